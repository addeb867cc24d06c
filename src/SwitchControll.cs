/*
 * Pages a horizontal ScrollRect between room pages and snaps to the nearest page after a drag.
 * Start creates one room per lab machine, stretches each content child to this object's width, and
 * records each page's normalized scroll position. OnEndDrag or pageTo picks a target page, and
 * Update eases the scroll toward it until the next drag begins. Other components read curIndex as
 * the current lab id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SwitchControll : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public float speed = 4;

    private List<float> posList = new List<float>();

    public GameObject roomPrefab;
    public Transform[] roomRects;

    private ScrollRect rect;

    private float targethorizontal = 0;

    bool isDrag = true;

    float startTime;

    float startDragHorizontal;

    public int curIndex;

    public MainScene scene;

    // Start is called before the first frame update
    void Start()
    {
        scene = scene ? scene : GameObject.FindObjectOfType<MainScene>();
        RectTransform trans = GetComponent<RectTransform>();
        rect = GetComponent<ScrollRect>();

        // Falls back to 4 rooms when no MainScene or no lab parameters are found.
        initialRooms(GameObject.FindObjectOfType<MainScene>()?.labParam?.lab_machine_num ?? 4);

        // num counts every content child, so any child already present also gets a page position.
        int num = rect.content.childCount;

        for (int i = 0; i < num; i++)
        {
            RectTransform tempTrans = rect.content.GetChild(i).GetComponent<RectTransform>();
            Debug.Log(i + " " + tempTrans.gameObject.name);
            tempTrans.sizeDelta = new Vector2(trans.rect.width, tempTrans.rect.height);
        }

        for (int i = 0; i < num; i++)
        {
            // Spreads pages evenly over 0 to 1: three pages sit at 0, 0.5 and 1. A single page
            // gets 0, which avoids dividing by zero.
            posList.Add(num > 1 ? (float)i / (num - 1) : 0f);
        }

        curIndex = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isDrag)
        {
            startTime += Time.deltaTime;
            // t grows with the time since the target was set, so at speed 4 it reaches 1 after
            // 0.25 s and Lerp lands exactly on the target.
            float t = startTime * speed;
            rect.horizontalNormalizedPosition = Mathf.Lerp(rect.horizontalNormalizedPosition, targethorizontal, t);
        }

    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Setting isDrag stops Update's easing so it does not pull against the user's drag.
        isDrag = true;
        // 开始拖拽
        startDragHorizontal = rect.horizontalNormalizedPosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // 结束拖拽
        Debug.Log("OnEndDrag");
        float posX = rect.horizontalNormalizedPosition;
        int index = 0;
        // Picks the page closest to where the drag ended, and ties keep the lower index. With
        // three pages and posX 0.7, the offsets are 0.7, 0.2 and 0.3, so page 1 wins.
        float offset = Mathf.Abs(posList[index] - posX);

        for (int i = 1; i < posList.Count; i++)
        {
            float offsetTemp = Mathf.Abs(posList[i] - posX);
            if (offsetTemp < offset)
            {
                index = i;
                offset = offsetTemp;
            }
        }

        // The sound plays only when the page actually changes.
        if(index != curIndex)
        {
            scene.playAudio(MainScene.AudioClipCode.C);
        }
        curIndex = index;
        targethorizontal = posList[curIndex];
        isDrag = false;
        startTime = 0;
    }

    public void pageTo(int index)
    {
        Debug.Log("pageTo......");
        curIndex = index;
        // index must be below the page count or posList throws, and no sound plays on this path.
        targethorizontal = posList[curIndex];
        isDrag = false;
        startTime = 0;
    }

    void initialRooms(int count)
    {
        clearRooms();
        roomRects = new Transform[count];
        for(int i = 0; i < count; ++i)
        {
            roomRects[i] = GameObject.Instantiate(roomPrefab, this.rect.content.transform).transform;
            Room room = roomRects[i].GetComponent<Room>();
            room.index = i;
            // Registers each room's slot group in the shared container in page order.
            Data.DataContainer.get().slotContainerGroups.Add(room.slotContainerGroup);
        }
    }

    void clearRooms()
    {
        if(roomRects != null)
        {
            for(int i = 0; i < roomRects.Length; ++i)
            {
                // DestroyImmediate removes the rooms at once, so they stop counting as content
                // children right away.
                GameObject.DestroyImmediate(roomRects[i].gameObject);
            }
            roomRects = null;
        }
    }
}
