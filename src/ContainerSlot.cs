/*
 * Represents one row slot that opens and closes its own group of expand slots. start gives it its
 * owning group and its index, and the index picks its sprite from the room theme. A click, or
 * hovering while a material is dragged, toggles the group, reports the slot to the owning group
 * and plays a sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ContainerSlot : MonoBehaviour, IPointerEnterHandler
{
    public Sprite[] images;
    public GameObject expandGroup;
    public MainScene scene;

    public SlotContainerGroup slotContainerGroup { get; set; }

    private int _index = -1;
    public int index {

        get { return _index; } 
        
        // This setter reads slotContainerGroup, so start assigns the group before the index; the
        // image must already be fetched in Awake.
        set { 
            _index = value;

            var sprites = slotContainerGroup.parentRoom.theme.rowSlotSprites;

            // A missing or empty theme array falls back to the slot's own images.
            sprites = sprites == null || sprites.Length == 0 ?  images : sprites;

            // An index past the end reuses the first sprite; with 3 sprites, index 5 shows
            // sprites[0].
            if (sprites.Length > _index) {
                image.sprite = sprites[_index];
            }
            else
            {
                image.sprite = sprites[0];
            }
        } 
    
    }

    Image image;

    public ExpandSlot[] getExpandSlots() { return expandGroup.GetComponentsInChildren<ExpandSlot>(); }

    private void Awake()
    {
        image = GetComponent<Image>();
    }


    // Start is called before the first frame update
    void Start()
    {
        scene = scene ? scene : FindObjectOfType<MainScene>();
    }

    private void OnDestroy()
    {
        Destroy(expandGroup.gameObject);
    }

    public void start(int index, SlotContainerGroup group)
    {
        slotContainerGroup = group;

        this.index = index;
    }

    public void onClicked()
    {
        expandGroup?.SetActive(!expandGroup.activeInHierarchy);

        slotContainerGroup.slotExpanded(this);

        scene.playAudio(MainScene.AudioClipCode.A);
    }

    public void expand()
    {
        if(!expandGroup.activeInHierarchy)
            expandGroup.SetActive(true);
    }

    public void collapse()
    {
        if (expandGroup.activeInHierarchy)
            expandGroup.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering opens a closed group only while some material slot of the room is dragging, so
        // a drag can reach the expand slots without a click.
        if (!slotContainerGroup.parentRoom.materialContainer.isDragging || expandGroup.activeInHierarchy)
            return;

        onClicked();
    }

}
