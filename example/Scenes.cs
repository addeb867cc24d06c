// The player's scenes: scene 0 and scene 1 built as their scene files would be (scene files are
// not written), every public field that the scripts name wired. Art is blank placeholders:
// sprites and clips are only names. Each root is built switched off, then switched on, so every
// Awake sees wired fields.
using System.Linq;
using Data;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// roomCount sets how many themes Lab builds, and bottleCount sets how many bottles the bottle
    /// template holds.
    /// </summary>
    public const int roomCount = 3, bottleCount = 5;

    public static void Register()
    {
        Engine.RegisterScene(0, Menu);
        Engine.RegisterScene(1, Lab);
    }

    static GameObject make(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        // The active argument applies only to children; a root always starts off and is switched
        // on at the end of Menu or Lab.
        go.SetActive(active && parent != null);
        go.transform.SetParent(parent?.transform);
        return go;
    }

    /// <summary>
    /// Sprites carry nothing but a name, which Show prints in brackets.
    /// </summary>
    static Sprite sprite(string name) => new Sprite { name = name };

    /// <summary>
    /// Creates a child object, attaches T to it and returns the component instead of the object.
    /// </summary>
    static T add<T>(string name, GameObject parent, bool active = true) where T : Component, new() => make(name, parent, active).AddComponent<T>();

    /// <summary>
    /// The press is routed by method name to target, so method must match a method on that
    /// component exactly as spelled, such as "toogleLog".
    /// </summary>
    static void button(GameObject go, Component target, string method)
    {
        var b = go.AddComponent<Button>();
        b.target = target;
        b.method = method;
    }

    /// <summary>
    /// Dialogs start hidden, with an Image on the dialog itself and a child named Text assigned to
    /// its text field.
    /// </summary>
    static Dialog dialog(string name, GameObject parent)
    {
        var d = add<Dialog>(name, parent, false);
        d.gameObject.AddComponent<Image>();
        d.text = add<Text>("Text", d.gameObject);
        return d;
    }

    /// <summary>
    /// The layout is shown, but both of its dialogs start hidden.
    /// </summary>
    static AttemptLayout layout(GameObject parent)
    {
        var l = add<AttemptLayout>("Layout", parent);
        l.tipDialog = dialog("TipDialog", l.gameObject);
        l.resultDialog = dialog("ResultDialog", l.gameObject);
        return l;
    }

    public static void Menu()
    {
        var root = make("Menu", null);
        var ui = root.AddComponent<UIScene>();
        ui.attemptLayout = layout(root);
        // Each menu button calls the UIScene method named here.
        button(make("Start", root), ui, "startGame");
        button(make("Help", root), ui, "help");
        button(make("Exit", root), ui, "exit");
        root.SetActive(true);
    }

    public static void Lab()
    {
        var root = make("Lab", null);
        var scene = root.AddComponent<MainScene>();
        scene.audioSource = root.AddComponent<AudioSource>();
        // Four clips, named A to D, for the scene's audio source; Player prints a clip's name when
        // AudioSource reports that it played.
        scene.audioClips = new[] { "A", "B", "C", "D" }.Select(n => new AudioClip { name = n }).ToArray();
        scene.score = add<Text>("Score", root);
        scene.score.text = "0";
        scene.dialog = dialog("Dialog", root);
        // The cast holds only if make's transform is a RectTransform; otherwise it throws while
        // the scene is built.
        scene.mcDraggingParent = (RectTransform)make("Dragging", root).transform;
        // Six material sprites named "1" to "6"; room makes one slot per sprite, named after it.
        scene.materials = Enumerable.Range(1, 6).Select(i => sprite(i.ToString())).ToArray();
        // One theme per room: for i = 1 this gives background1, bottle1 and row1-0 to row1-2.
        scene.themes = Enumerable.Range(0, roomCount).Select(i => new Theme
        {
            backgroundSprite = sprite("background" + i),
            expandSprite = sprite("bottle" + i),
            rowSlotSprites = Enumerable.Range(0, 3).Select(r => sprite("row" + i + "-" + r)).ToArray(),
        }).ToArray();
        scene.attemptLayout = layout(root);
        // The error log starts hidden, and LogButton calls toogleLog on the scene.
        scene.errorLog = make("Log", root, false);
        scene.errorPrinter = add<Text>("Printer", scene.errorLog);
        button(make("LogButton", root), scene, "toogleLog");

        // Templates are kept under this hidden object, so Show skips them; a clone takes its
        // template's own active flag, so a cloned Room is on.
        var prefabs = make("Prefabs", root, false);
        var scroll = add<ScrollRect>("Rooms", root);
        ((RectTransform)scroll.transform).sizeDelta = new Vector2(800, 600);
        // The scroll view is 800 by 600 and scrolls the Pages object, which Swipe moves through
        // horizontalNormalizedPosition.
        scroll.content = (RectTransform)make("Pages", scroll.gameObject).transform;
        scene.switchControll = scroll.gameObject.AddComponent<SwitchControll>();
        // The room template is built once here and handed to SwitchControll.
        scene.switchControll.roomPrefab = room(prefabs, scene.materials);

        var select = add<MainSelectDialog>("Select", root);
        select.gameObject.AddComponent<Image>();
        select.text = add<Text>("Text", select.gameObject);
        // The Yes and No buttons start hidden inside Buttons, and each calls its method on the
        // select dialog.
        select.buttonGroup = make("Buttons", select.gameObject, false);
        button(make("Yes", select.buttonGroup), select, "yesClick");
        button(make("No", select.buttonGroup), select, "noClick");
        select.girl = add<Girl>("Girl", select.gameObject);
        // Girl and the select dialog point to each other.
        select.girl.dialog = select;

        // The Collapse toggle's controller is given Panel, a sibling under the root rather than a
        // child of the toggle.
        add<Toggle>("Collapse", root).gameObject.AddComponent<CollapseController>().collapseObject = make("Panel", root);
        root.SetActive(true);
    }

    static GameObject room(GameObject prefabs, Sprite[] materials)
    {
        // The Room template lives under Prefabs, not under the scroll content.
        var room = add<Room>("Room", prefabs);
        room.background = make("Background", room.gameObject);
        room.background.AddComponent<Image>();
        room.materialContainer = add<MaterialContainer>("Materials", room.gameObject);
        foreach (var m in materials)
        {
            // Each slot can be found by its material's name, as in "Lab/Prefabs/Room/Materials/3".
            var slot = add<MaterialSlot>(m.name, room.materialContainer.gameObject);
            slot.material = add<Image>("Material", slot.gameObject);
            slot.material.sprite = m;
            slot.numberText = add<Text>("Number", slot.gameObject);
        }
        var group = room.slotContainerGroup = add<SlotContainerGroup>("Group", room.gameObject);
        group.slotsGroup = make("Rows", group.gameObject);
        // The group points back to its room, and Cancel calls cancelExp on the group.
        group.parentRoom = room;
        button(make("Cancel", room.gameObject), group, "cancelExp");

        // Row is a sibling of Room under Prefabs, so cloning the Room leaves slotPrefab pointing
        // to this one shared template, because clone only remaps references into the cloned
        // subtree.
        var row = add<ContainerSlot>("Row", prefabs);
        row.gameObject.AddComponent<Image>();
        button(row.gameObject, row, "onClicked");
        group.slotPrefab = row.gameObject;

        // The bottle template is likewise outside Room; all its bottles share the name Bottle, so
        // paths tell them apart as Bottle#0 to Bottle#4.
        group.expandSlotPrefab = make("Bottles", prefabs);
        for (int i = 0; i < bottleCount; i++)
        {
            var bottle = add<ExpandSlot>("Bottle", group.expandSlotPrefab);
            bottle.gameObject.AddComponent<Image>();
            // The score flags start hidden.
            bottle.highScoreFlag = make("High", bottle.gameObject, false);
            bottle.littleHighScoreFlag = make("Medium", bottle.gameObject, false);
            bottle.lowScoreFlag = make("Low", bottle.gameObject, false);
            bottle.boomFlag = make("Boom", bottle.gameObject, false);
            bottle.score = add<Text>("Score", bottle.gameObject);
            // The Score text carries an Animator, so Show lists its parameters once it has any.
            bottle.score.gameObject.AddComponent<Animator>();
            bottle.highlightAnimator = add<Animator>("Highlight", bottle.gameObject);
            // The material and tip images start hidden.
            bottle.material = add<Image>("Material", bottle.gameObject, false);
            bottle.tip = add<Image>("Tip", bottle.gameObject, false);
        }
        return room.gameObject;
    }
}
