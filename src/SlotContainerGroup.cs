/*
 * Builds one room's rows of container slots, each paired with a hidden group of expand slots, and
 * handles actions on them. Start removes placeholder children and creates one row per lab row from
 * the scene's lab parameters. startExp checks every expand slot for a material, and cancelExp
 * takes materials back from all of them. The score and recommendation requests find an expand
 * slot's row and bottle, then call the scene's service with the current lab index. slotExpanded
 * collapses every row except the one just expanded.
 */
using UnityEngine;
using Data;

public class SlotContainerGroup : MonoBehaviour
{
    public MainScene scene;

    public GameObject slotsGroup;
    public GameObject slotPrefab;
    public GameObject expandSlotPrefab;

    public Room parentRoom;
    public bool expFinshed = false;

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("start");
        scene = scene ? scene : GameObject.FindObjectOfType<MainScene>();
        // The scene's labParam must be set before this Start runs; the row count read here fixes
        // the length of slots.
        int row = scene.labParam.lab_row_num;
        Debug.Log("row " + row);
        clearOriSlots();
        initialSlots(row);
    }

    void clearOriSlots()
    {
        // Destroy is deferred to the end of the frame, so child indices stay valid while the loop
        // runs.
        int n = slotsGroup.transform.childCount;
        for (int i = 0; i < n; ++i)
        {
            GameObject.Destroy( slotsGroup.transform.GetChild(i).gameObject );
        }
        n = this.transform.childCount;
        for (int i = 0; i < n; ++i)
        {
            // Among this object's own children, only those tagged Toremove are destroyed; the rest
            // stay.
            if(this.transform.GetChild(i).tag != "Toremove")
                continue;
            GameObject.Destroy(this.transform.GetChild(i).gameObject);
        }
    }


    public void startExp()
    {
        Debug.Log("start exp");

        // flag stays true only if every expand slot in every row passes checkMaterial; the first
        // failure ends both loops.
        bool flag = true;
        foreach (var slot in slots)
        {
            var expandSlots = slot.getExpandSlots();
            ExpandSlot emptySlot = null;
            foreach (var expSlot in expandSlots)
            {
                if (!expSlot.checkMaterial())
                {
                    flag = false;
                    emptySlot = expSlot;
                    break;
                }
            }
            if(!flag)
            {
                // Expands the failing row, highlights its first empty expand slot, then shows a
                // tip.
                slot.expand();
                emptySlot?.setHightlight();
                scene.tip("粗心了喂，这里还没放好原料呢");
                break;
            }
        }

        if(flag)
        {
            scene.playAudio(MainScene.AudioClipCode.D);
            // expFinshed is set only on success and is not reset in this class.
            expFinshed = true;
        }
    }

    public void cancelExp()
    {
        Debug.Log("cancel exp");
        foreach (var slot in slots)
        {
            var expandSlots = slot.getExpandSlots();
            foreach (var expSlot in expandSlots)
            {
                // Calls retrieveMaterial on every expand slot of every row, without first checking
                // what each one holds.
                expSlot.retrieveMaterial();
            }
        }
        scene.playAudio(MainScene.AudioClipCode.B);
    }

    public int computeMaterialScore(ExpandSlot expandSlot, int material_id, bool op = true)
    {
        // Finds the expand slot by reference. For the third bottle of the second row, r is 1 and c
        // is 2, so row 1 and bottle 2 are sent.
        int bottle_id = 0, row_id = 0;
        for (int r = 0; r < slots.Length; ++r)
        {
            var expandSlots = slots[r].getExpandSlots();
            for (int c = 0; c < expandSlots.Length; ++c)
            {
                // Both stay 0 when no slot matches.
                if(expandSlots[c] == expandSlot)
                {
                    bottle_id = c;
                    row_id = r;
                }
            }
        }
        // The lab id is the room switcher's current page index, not this group's parentRoom.index.
        int labId = scene.switchControll.curIndex;

        // op chooses the operation request, which passes the bottle score and the returned level.
        // Otherwise the evaluation request passes the machine score with a fixed "high" level.
        if(op)
        {
            scene.service.confirmMaterial(labId, row_id, bottle_id, material_id, (m) =>
             {
                 expandSlot.opScoreGet(m.lab_bottle_score, m.lab_op_level);
                 scene.tip(m.lab_op_msg);
             },
             null
            );
        }
        else
        {
            scene.service.evaluateShow(labId, row_id, bottle_id, material_id, (m) =>
            {
                expandSlot.evalScoreGet(m.lab_machine_score, "high");
                scene.tip(m.lab_op_msg);
            },
            null
            );
        }

        // The score arrives later through the callback, so this always returns 0.
        return 0;
    }

    public void getMaterialCommend(ExpandSlot expandSlot)
    {
        // Locates the slot the same way as computeMaterialScore, so an unmatched slot is sent as
        // row 0, bottle 0.
        int bottle_id = 0, row_id = 0;
        for (int r = 0; r < slots.Length; ++r)
        {
            var expandSlots = slots[r].getExpandSlots();
            for (int c = 0; c < expandSlots.Length; ++c)
            {
                if (expandSlots[c] == expandSlot)
                {
                    bottle_id = c;
                    row_id = r;
                }
            }
        }
        int labId = scene.switchControll.curIndex;

        // No failure callback is passed, so only a successful reply reaches the expand slot.
        scene.service.materialCommend(labId, row_id, bottle_id, (m) =>
            {
                expandSlot.materialCommend(m.high_material_id);
            },
            null
        );
    }

    void initialSlots(int count)
    {
        clearSlots();
        // Rows are created in order, so slots[i] is row i and its ContainerSlot is started with
        // index i.
        this.slots = new ContainerSlot[count];
        for (int i = 0; i < count; ++i)
        {
            GameObject slot = GameObject.Instantiate(slotPrefab, slotsGroup.transform);
            // Each expand group sits under this object rather than slotsGroup and starts hidden;
            // the ContainerSlot keeps the reference to show it later.
            GameObject expandGroup = GameObject.Instantiate(expandSlotPrefab, this.transform);

            ContainerSlot containerSlot = slot.GetComponent<ContainerSlot>();
            expandGroup.SetActive(false);
            containerSlot.start(i, this);
            containerSlot.expandGroup = expandGroup;
            initExpandSlot(expandGroup);

            slots[i] = containerSlot;
        }
    }

    void initExpandSlot(GameObject expandGroup)
    {
        var expandSlots = expandGroup.GetComponentsInChildren<ExpandSlot>();
        for (int i = 0; i < expandSlots.Length; ++i)
        {
            expandSlots[i].slotContainerGroup = this;
            // parentRoom must be assigned before Start runs, since its theme is read for every
            // expand slot.
            if (parentRoom.theme.expandSprite)
            {
                expandSlots[i].changeSpriteTheme(parentRoom.theme.expandSprite);
            }
        }
    }

    void clearSlots()
    {
        if (this.slots != null)
        {
            for (int i = 0; i < this.slots.Length; ++i)
            {
                GameObject.Destroy(this.slots[i].gameObject);
            }
            this.slots = null;
        }
    }

    public void slotExpanded(ContainerSlot slot)
    {
        if(slots != null)
        {
            for(int i = 0; i < slots.Length; ++i)
            {
                // Rows are compared by reference, so the newly expanded row stays open; a slot
                // from another group would collapse every row here.
                if(slots[i] != slot)
                {
                    slots[i].collapse();
                }
            }
        }
    }

    ContainerSlot[] slots;
}
