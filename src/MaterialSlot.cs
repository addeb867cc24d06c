/*
 * Lets a UI slot that shows a material sprite and a count be dragged while the count is positive.
 * On drag start it either clones its material image or detaches itself, moves that object under
 * draggingParent, and adds a semi-transparent CanvasGroup that lets raycasts through. Each drag
 * event moves the object to the pointer, and drag end destroys the clone or restores the slot's
 * saved parent and position. Subclasses can hook in before and after a drag and can override the
 * reparenting and the added components.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Data;

public class MaterialSlot : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform draggingParent;
    public GameObject draggingFlag;
    public Image material;
    public Text numberText;

    public bool draggable = true;
    public bool createDragObj = true;
    public float draggingAlpha = 0.75f;

    GameObject dragObj;

    public bool dragging;
    Transform oriParent;
    Vector2 oriPosition;

    RectTransform rectTransform;

    /// <summary>
    /// The sprite's name must be an integer string such as "12", or int.Parse throws.
    /// </summary>
    public int materialID { get { return int.Parse(this.material.sprite.name); } }
    public int number
    {
        // The count round-trips through the label text, so the text must hold a plain integer;
        // setting 7 writes "7".
        get { return int.Parse(this.numberText.text); }
        set { this.numberText.text = string.Format("{0}", value); }
    }

    // Start is called before the first frame update
    void Start()
    {
        rectTransform = transform as RectTransform;
        // When none is assigned, falls back to the first Text found on this object or its
        // children.
        this.numberText = this.numberText ? this.numberText : this.GetComponentInChildren<Text>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public Sprite getMaterial()
    {
        // Reads the first child's Image, which need not be the assigned material image, and throws
        // if the slot has no children.
        var image = this.transform.GetChild(0).GetComponent<Image>();
        return image?.sprite;
    }

    public bool isDraggable()
    {
        // A count of 0 or less blocks dragging, and a non-numeric label makes this throw.
        return draggable && number > 0;
    }

    #region 拖动
    public void OnBeginDrag(PointerEventData data)
    {
        if (!isDraggable())
        {
            return;
        }
        dragging = true;
        onBeforeDrag();
        // A clone leaves the slot where it is; without a clone, the slot itself moves and must be
        // restored on release.
        if (createDragObj)
        {
            dragObj = createDraggingObject();
        }
        else
        {
            dragObj = convertToDraggingObject();
        }
        // Places the object at the pointer at once, so it does not wait at its old spot for the
        // first drag event.
        updateDraggingObjectPosition(data);
    }

    public void OnDrag(PointerEventData data)
    {
        if (!isDraggable())
        {
            return;
        }
        dragging = true;
        updateDraggingObjectPosition(data);
    }

    public void OnEndDrag(PointerEventData data)
    {
        // Releases only a drag that actually began; if the count dropped to 0 mid-drag, OnDrag
        // stops moving the object, but the release still happens here.
        if (dragging)
        {
            releaseDrag();
        }
    }

    protected virtual void onBeforeDrag()
    {
    }

    protected virtual void onAfterDrag()
    {
    }

    // implementation
    GameObject createDraggingObject()
    {
        // The clone copies the material image and starts under the slot's parent, then
        // adjustDraggingObjectTransform moves it under draggingParent.
        var newDragObj = GameObject.Instantiate(this.material.gameObject, this.transform.parent);
        adjustDraggingObjectTransform(newDragObj);
        createDraggingObjectComponents(newDragObj);
        return newDragObj;
    }

    GameObject convertToDraggingObject()
    {
        // resetFromDraggingObject reads back the parent and anchored position saved here.
        oriParent = this.transform.parent;
        oriPosition = rectTransform.anchoredPosition;
        adjustDraggingObjectTransform(this.gameObject);
        createDraggingObjectComponents(this.gameObject);
        return this.gameObject;
    }

    protected virtual void adjustDraggingObjectTransform(GameObject go)
    {
        var rect = go.transform as RectTransform;
        rect.SetParent(draggingParent);
        // As the last sibling, the object draws above the other children of draggingParent.
        rect.SetAsLastSibling();
        preventDraggingObjectSizeChange(rect);
    }

    void preventDraggingObjectSizeChange(RectTransform rt)
    {
        RectTransform rect = this.transform as RectTransform;
        // Copies the slot's sizeDelta so the dragged object keeps the slot's size under its new
        // parent.
        rt.sizeDelta = rect.sizeDelta;
    }

    protected virtual void createDraggingObjectComponents(GameObject go)
    {
        var group = go.AddComponent<CanvasGroup>();
        // Raycasts pass through the dragged object, so whatever lies under the pointer still
        // receives drop and hover events.
        group.blocksRaycasts = false;
        group.alpha = draggingAlpha;
    }

    void updateDraggingObjectPosition(PointerEventData eventData)
    {
        RectTransform rect = dragObj.transform as RectTransform;
        Vector3 pos;
        // Projects onto the dragged object's own plane; if the pointer ray misses it, the position
        // is left unchanged for this event.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, eventData.position,
            eventData.pressEventCamera, out pos))
        {
            rect.position = pos;
        }
    }

    void releaseDrag()
    {
        Debug.Log("releaseDrag");
        dragging = false;
        onAfterDrag();
        if (createDragObj)
        {
            Destroy(dragObj);
        }
        else
        {
            resetFromDraggingObject();
        }
        dragObj = null;
    }

    void resetFromDraggingObject()
    {
        this.transform.SetParent(oriParent);
        rectTransform.anchoredPosition = oriPosition;
        // Removing the CanvasGroup added at drag start restores full opacity and raycast blocking.
        Destroy(this.transform.GetComponent<CanvasGroup>());
    }

    public static Vector2 screen2Local(Vector2 pos, RectTransform rt, Camera camera = null)
    {
        if (camera == null)
        {
            // A null camera is replaced with Camera.main before the conversion.
            camera = Camera.main;
        }
        Debug.Log("camera: " + camera + ", Camera.main: " + Camera.main + ", Camera.current: " + Camera.current);
        Vector2 localCursor;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, pos, camera, out localCursor))
        {
            return localCursor;
        }
        // When the point cannot be projected onto the rectangle's plane, the screen position is
        // returned unchanged.
        return pos;
    }

    private void SetDraggedPosition(PointerEventData eventData)
    {
        RectTransform rect = this.gameObject.GetComponent<RectTransform>();
        Vector3 pos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, eventData.position,
            eventData.pressEventCamera, out pos))
        {
            rect.position = pos;
        }
    }

    #endregion
}
