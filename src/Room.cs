/*
 * Applies the room's theme background and connects the scene's material container to this room.
 * The theme comes from the scene's theme list at the index the room switcher assigns.
 */
using UnityEngine;

public class Room : MonoBehaviour
{
    public GameObject background;
    public MaterialContainer materialContainer;
    public SlotContainerGroup slotContainerGroup;

    private void Awake()
    {
        // Finding the scene in Awake makes it available before Start reads the theme through it.
        scene = scene ? scene : GameObject.FindObjectOfType<MainScene>();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (theme.backgroundSprite && background)
        {
            background.GetComponent<UnityEngine.UI.Image>().sprite = theme.backgroundSprite;
        }

        materialContainer = materialContainer ? materialContainer : FindObjectOfType<MaterialContainer>();
        materialContainer.draggingParent = scene.mcDraggingParent;
        materialContainer.parentRoom = this;
    }

    public int index { get; set;}
    /// <summary>
    /// index must lie within scene.themes, or this throws.
    /// </summary>
    public Data.Theme theme{ get{ return scene.themes[index]; } }
    public MainScene scene;
}
