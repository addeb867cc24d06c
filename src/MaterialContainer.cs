/*
 * Gathers every MaterialSlot below its children at Start. Unless the container is tagged
 * "Toremove", each slot gets the dragging parent and its stock count from the room's material
 * parameters. isDragging reports whether any of those slots is dragging.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MaterialContainer : MonoBehaviour
{
    public RectTransform draggingParent;

    private List<MaterialSlot> materialSlots;
    public MainScene scene;


    /// <summary>
    /// Valid only after Start, since materialSlots is created there.
    /// </summary>
    public bool isDragging {

        get {

            foreach (var slot in materialSlots) {

                if (slot.dragging)
                    return true;
            }

            return false;
        }
    }

    [HideInInspector]
    public Room parentRoom;

    // Start is called before the first frame update
    void Start()
    {
        scene = scene ? scene : FindObjectOfType<MainScene>();

        materialSlots = new List<MaterialSlot>();

        int childCount = transform.childCount;

        for (int i = 0; i < childCount; i++) {
            var slots = transform.GetChild(i).GetComponentsInChildren<MaterialSlot>();

            materialSlots.AddRange(slots);
        }
           
        
        initSlots();
    }

    private void initSlots()
    {
        //this is for fixed material
        if (tag == "Toremove")
            return;

        foreach (var slot in materialSlots) {
            slot.draggingParent = draggingParent;
            // materialID is one-based, so slot 1 reads getMaterialNumber(0); parentRoom must be
            // assigned before Start runs.
            slot.number = scene.materialParam(parentRoom.index).getMaterialNumber(slot.materialID - 1);
        }

    }
}
