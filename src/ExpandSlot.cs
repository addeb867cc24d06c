/*
 * Acts as a drop target for materials dragged from MaterialSlots. Entering with a drag asks the
 * owning group for a preview score (op true). Dropping places the material, moves stock counts
 * between source slots and asks for the real score (op false). Clicking a filled slot returns its
 * material, and clicking an empty one asks the group for a recommendation shown in tip. The
 * dragging flag links these steps: enter sets it, exit or a finished drop clears it, and a drop
 * without it is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ExpandSlot : MonoBehaviour, IDropHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject highScoreFlag;
    public GameObject lowScoreFlag;
    public GameObject littleHighScoreFlag;
    public GameObject boomFlag;
    public Text score;
    public Animator highlightAnimator;

    const string HightLevel = "high";
    const string LowLevel = "low";
    const string LittleHightLevel = "medium";
    const string Nope = "nope";

    public MainScene scene;
    public SlotContainerGroup slotContainerGroup;

    public Image material;
    public Image tip;

    MaterialSlot materialSlot;
    MaterialSlot oldMaterialSlot;

    Animator textAnimator;

    int materialScore;

    GameObject curFlag;

    bool dragging;

    bool emptyClicked;

    private void Awake()
    {
        scene = scene ? scene : FindObjectOfType<MainScene>();

        textAnimator = score.GetComponent<Animator>();
    }

    public void changeSpriteTheme(Sprite sprite) { GetComponent<Image>().sprite = sprite; } 

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!slotContainerGroup.parentRoom.materialContainer.isDragging)
            return;

        Debug.Log("drag enter expand:");

        var materialSlot = getDragContainer(eventData);

        if (!materialSlot)
            return;

        dragging = true;

        // Material ids come from sprite names read as one-based numbers, so a sprite named "3"
        // gives id 2; int.Parse throws on a non-numeric name.
        handleScore(int.Parse(materialSlot.getMaterial().name) - 1);
    }

    MaterialSlot getDragContainer(PointerEventData data)
    {
        var dragObject = data.pointerDrag;

        if (dragObject == null)
            return null;

        var materialSlot = dragObject.GetComponent<MaterialSlot>();

        // A slot that reports itself not draggable is treated as no drag at all.
        if (materialSlot == null || !materialSlot.isDraggable())
            return null;

        return materialSlot;
    }

    void handleScore(int materialID, bool op = true) { 
        slotContainerGroup.computeMaterialScore(this, materialID, op);
    }

    public void opScoreGet(int score = 0, string opLevel = HightLevel)
    {
        Debug.Log("score!" + score + " : " + this.score.gameObject.activeSelf);

        // An unknown level string leaves curFlag at its previous value.
        switch (opLevel)
        {
            case HightLevel:
                curFlag = highScoreFlag;
                break;
            case LittleHightLevel:
                curFlag = littleHighScoreFlag;
                break;
            case LowLevel:
                curFlag = lowScoreFlag;
                break;
            case Nope:
                curFlag = boomFlag;
                break;
        }

        this.score.text = string.Format("+{0}",score);

        // The text is updated every time, but the flag and the text animation only show while a
        // drag hovers this slot.
        if (!dragging)
            return;

        tipShow(true);

    }

    private void tipShow(bool show)
    {
        curFlag?.SetActive(show);

        textAnimator.SetBool("tip", show);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (dragging)
        {
            dragEnd();
        }
    }

    private void dragEnd()
    {
        tipShow(false);
        dragging = false;
    }

    public void OnDrop(PointerEventData eventData)
    {
        Debug.Log("drop expand:");

        var materialSlot = getDragContainer(eventData);

        if (!materialSlot || !dragging)
            return;

        // The slot of the material being replaced is kept so processItemDrop can give its unit
        // back.
        oldMaterialSlot = this.materialSlot;

        this.materialSlot = materialSlot;

        processItemDrop(this.materialSlot.getMaterial());

        dragEnd();

    }

    protected void processItemDrop(Sprite image)
    {
        if (!image)
            return;

        // A replaced material returns one unit to its old source before one unit is taken from the
        // new source.
        if(oldMaterialSlot)
            oldMaterialSlot.number++;

        materialSlot.number--;

        material.sprite = image;
        material.gameObject.SetActive(true);

        // A recommendation tip left by an empty click is reset and hidden once a material lands.
        if (emptyClicked)
            emptyClick(emptyClicked = false);

        Debug.Log("drop material: " + image.name);

        scene.playAudio(MainScene.AudioClipCode.B);

        highScoreFlag?.SetActive(false);

        lowScoreFlag?.SetActive(false);

        littleHighScoreFlag?.SetActive(false);

        boomFlag?.SetActive(false);

        textAnimator.SetTrigger("show");

        // The preview flags are hidden first, and then the group is asked for the final score with
        // op false.
        handleScore(int.Parse(image.name) - 1, false);
    }

    public void evalScoreGet(int score = 0, string opLevel = ExpandSlot.HightLevel)
    {
       Debug.Log("eavl score: " + score);

        // Replaces the scene total with the given score rather than adding to it.
        scene.totalScore = score;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!checkMaterial())
        {
            // The assignment passes true and also marks that a recommendation tip is pending.
            emptyClick(emptyClicked = true);
            return;
        }

        retrieveMaterial();

        scene.playAudio(MainScene.AudioClipCode.B);
    }

    public void materialCommend(int materialID)
    {
        // An id at or past the end of scene.materials shows no tip.
        if (scene.materials != null && scene.materials.Length > materialID)
        {
            Debug.Log("commend material: " + materialID);

            tip.sprite = scene.materials[materialID];

            tip.gameObject.SetActive(true);
        }
    }

    private void emptyClick(bool click)
    {
        Debug.Log("empty click" +click);

        if (click)
        {
            slotContainerGroup.getMaterialCommend(this);
        }
        else
        {
            tip.sprite = null;

            tip.gameObject.SetActive(false);
        }
    }

    public void retrieveMaterial()
    {
        if (!checkMaterial())
            return;

        material.sprite = null;
        material.gameObject.SetActive(false);
        materialSlot.number++;
        materialSlot = null;

        // After the slot is emptied, the group is told material id -1 with op false.
        handleScore(-1, false);
    }

    /// <summary>
    /// A slot counts as filled exactly when the material image has a sprite.
    /// </summary>
    public bool checkMaterial()
    { return this.material.sprite != null; }

    public void setHightlight() {
        highlightAnimator.SetTrigger("showTip");
    }


}
