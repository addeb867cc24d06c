// The player: does the engine's part and no more. It registers the scenes, loads scene 0, turns
// typed commands into pointer events and runs frames until the web replies have arrived.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Player state lives in static fields, so only one drag can be under way at a time: BeginDrag sets
/// the pointer, each Enter moves the hovered object, and Drop clears it.
/// </summary>
public static class Player
{
    /// <summary>
    /// The event data shared by BeginDrag, Enter and Drop; it is null until the first BeginDrag, so
    /// calling Enter or Drop before it throws.
    /// </summary>
    static PointerEventData pointer;
    /// <summary>
    /// What the dragging pointer is over now; null before the first Enter and after each Drop.
    /// </summary>
    static GameObject hovered;
    static bool quit;

    public static void Main()
    {
        // Application.Quit only raises this event, so the loop below ends after the command that
        // quit has finished.
        Application.quitting += () => quit = true;
        AudioSource.played += s => Console.WriteLine("sound: " + s.clip?.name);
        Boot();
        string line;
        // The loop also ends when input runs out, because ReadLine then gives null.
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // Each command is echoed so that the output that follows can be matched to it.
            Console.WriteLine("> " + line);
            Run(line);
        }
    }

    public static void Boot()
    {
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Engine.Settle();
    }

    /// <summary>Runs one command, then frames until the web replies have arrived.</summary>
    public static void Run(string line)
    {
        // Repeated spaces give no empty words; an empty line gives no words at all, so
        // FirstOrDefault yields null and the help text is printed.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A missing argument, a number that fails to parse or an unknown path throws; only the
        // message is printed, and the frames below still run.
        try
        {
            switch (words.FirstOrDefault())
            {
                case "click": Click(words[1]); break;
                // Every word after FROM is entered in turn, and the last one is the drop target:
                // "drag A B C" begins on A, enters B, then C, and drops on C.
                case "drag": Drag(words[1], words.Skip(2).ToArray()); break;
                // Parsed with the invariant culture, so "0.5" reads the same on every machine.
                case "swipe": Swipe(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                // These cases return early: frames already steps its own count, and show and quit
                // change nothing that needs frames.
                case "frames": Engine.Settle(int.Parse(words[1])); return;
                case "show": Console.Write(Show(words.ElementAtOrDefault(1))); return;
                case "quit": quit = true; return;
                default: Console.WriteLine("commands: click PATH | drag FROM [VIA ...] TO | swipe X | frames N | show [PATH] | quit"); return;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        // Settle steps frames while coroutines, pending Starts or a scene load remain (for at most
        // 20 s), then 30 frames more.
        Engine.Settle();
    }

    /// <summary>Names from the root joined by /; name#N is the Nth of the siblings so named.</summary>
    public static GameObject Find(string path)
    {
        // Each part is searched among the matches' children, beginning with the scene roots:
        // "Lab/Select/Buttons/Yes" takes four steps down, and "Bottle#2" picks the third sibling
        // named Bottle.
        var found = Engine.roots;
        GameObject go = null;
        foreach (var part in path.Split('/'))
        {
            var name = part.Split('#');
            // Inactive objects are found too; an index past the count or below zero gives null,
            // which reports the whole path.
            go = found.Where(o => o.name == name[0]).ElementAtOrDefault(name.Length > 1 ? int.Parse(name[1]) : 0)
                ?? throw new ArgumentException("no object " + path);
            found = childrenOf(go);
        }
        return go;
    }

    /// <summary>
    /// Children come in transform order, the same order that Show counts in, so Show's #N labels
    /// can be passed back to Find.
    /// </summary>
    static List<GameObject> childrenOf(GameObject go) =>
        Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject).ToList();

    static void send<T>(GameObject go, Action<T> handle)
    {
        // Nothing is sent to a null or destroyed object or to one hidden in the hierarchy;
        // otherwise every component implementing T gets the call, in component order.
        if (go && go.activeInHierarchy)
            foreach (var handler in go.GetComponents<T>())
                handle(handler);
    }

    public static void Click(string path)
    {
        var go = Find(path);
        // Unlike send, a hidden target is reported as an error instead of being skipped silently.
        if (!go.activeInHierarchy)
            throw new ArgumentException(path + " is not shown");
        send<IPointerClickHandler>(go, h => h.OnPointerClick(new PointerEventData()));
        // Buttons and toggles are also pressed directly, after any click handlers have run.
        go.GetComponent<Button>()?.Press();
        go.GetComponent<Toggle>()?.Press();
    }

    public static void BeginDrag(string path)
    {
        // BeginDrag does not check that the object is shown; send then skips the handlers of a
        // hidden object.
        pointer = new PointerEventData { pointerDrag = Find(path) };
        send<IBeginDragHandler>(pointer.pointerDrag, h => h.OnBeginDrag(pointer));
    }

    /// <summary>The dragging pointer leaves what it was over and enters <paramref name="path"/>.</summary>
    public static void Enter(string path)
    {
        // On the first Enter of a drag, hovered is null, so no exit is sent.
        send<IPointerExitHandler>(hovered, h => h.OnPointerExit(pointer));
        hovered = Find(path);
        send<IPointerEnterHandler>(hovered, h => h.OnPointerEnter(pointer));
        // The dragged object gets OnDrag after each move, once the new target has had its enter.
        send<IDragHandler>(pointer.pointerDrag, h => h.OnDrag(pointer));
    }

    /// <summary>Lets go of the drag, dropping on what the pointer is over.</summary>
    public static void Drop()
    {
        // The drop goes to the target before the dragged object ends its drag; with no VIA or TO
        // words, hovered is null and no drop is sent.
        send<IDropHandler>(hovered, h => h.OnDrop(pointer));
        send<IEndDragHandler>(pointer.pointerDrag, h => h.OnEndDrag(pointer));
        // Cleared so that the next drag's first Enter sends no exit to a stale object.
        hovered = null;
    }

    public static void Drag(string from, string[] over)
    {
        BeginDrag(from);
        foreach (var path in over)
        {
            Enter(path);
            // Frames run between moves, so replies and Updates triggered by one enter land before
            // the next.
            Engine.Settle();
        }
        Drop();
    }

    public static void Swipe(float x)
    {
        var scroll = UnityEngine.Object.FindObjectOfType<ScrollRect>();
        var data = new PointerEventData { pointerDrag = scroll.gameObject };
        send<IBeginDragHandler>(scroll.gameObject, h => h.OnBeginDrag(data));
        // The position is set directly between the begin and end events, with no OnDrag in
        // between.
        scroll.horizontalNormalizedPosition = x;
        send<IEndDragHandler>(scroll.gameObject, h => h.OnEndDrag(data));
    }

    /// <summary>The active objects under path (all when null), with their texts, sprites, toggles
    /// and animator values.</summary>
    public static string Show(string path = null)
    {
        var text = new StringBuilder();
        // With no path, every root is shown; otherwise only the subtree at path, found whether or
        // not it is active.
        foreach (var go in path == null ? Engine.roots : new[] { Find(path) }.ToList())
            show(go, go.name, "", text);
        return text.ToString();
    }

    static void show(GameObject go, string name, string indent, StringBuilder text)
    {
        // An object that is switched off is skipped together with its whole subtree.
        if (!go.activeSelf)
            return;
        text.Append(indent).Append(name);
        // Newlines are escaped so that each object stays on one output line.
        if (go.GetComponent<Text>() is Text t)
            text.Append(" \"").Append(t.text.Replace("\n", "\\n")).Append('"');
        if (go.GetComponent<Image>()?.sprite is Sprite s)
            text.Append(" [").Append(s.name).Append(']');
        if (go.GetComponent<Toggle>() is Toggle toggle)
            text.Append(toggle.isOn ? " (on)" : " (off)");
        if (go.GetComponent<Animator>() is Animator a && a.parameters.Count > 0)
            text.Append(" {").Append(string.Join(", ", a.parameters.Select(p => p.Key + "=" + p.Value))).Append('}');
        text.AppendLine();
        var children = childrenOf(go);
        foreach (var child in children)
        {
            // The #N label is counted among all same-named siblings, inactive ones included, just
            // as Find counts them: five bottles are listed as Bottle#0 through Bottle#4.
            var same = children.Where(c => c.name == child.name).ToList();
            show(child, same.Count > 1 ? child.name + "#" + same.IndexOf(child) : child.name, indent + "  ", text);
        }
    }
}
