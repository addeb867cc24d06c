/*
 * Runs the start-experiment conversation. Clicks on the character switch between a prompt and
 * showing the yes/no buttons. startup, reached from the yes button, walks the slot container
 * groups of the shared DataContainer. It then either requests the final level for the total score
 * or points the player to the unfinished group.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Data;

public class Girl : MonoBehaviour, IPointerClickHandler
{
    public MainScene scene;
    public MainSelectDialog dialog;

    public const string startupString = "准备开启实验了吗，令人激动的时刻就要到了吗？";
    public const string tipString = "左右滑动一下屏幕吧，肯定还有原料没放好。";
    public const string cancelString = "深思熟虑是个好习惯，再次点击消除对话框";

    DataContainer dataContainer;

    bool firstClick = true;

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("click girl");

        // The first click only sets the prompt; the second shows the buttons and resets the flag,
        // so the cycle repeats.
        if (firstClick)
        {
            dialog.text.text = startupString;

            firstClick = false;

            return;
        }

        firstClick = true;

        dialog.buttonGroup.SetActive(true);
    }

    private void Start()
    {
        scene = scene ? scene : FindObjectOfType<MainScene>();

        dataContainer = DataContainer.get();
    }

    /// <summary>
    /// Each group is started in order, and the loop stops at the first unfinished one.
    /// </summary>
    public void startup(MainSelectDialog dialog)
    {

        var groups = dataContainer.slotContainerGroups;

        int unfinishedIndex = 0;

        bool finshed = true;

        for (int i = 0; i < groups.Count; i++)
        {
            groups[i].startExp();

            if (!groups[i].expFinshed)
            {
                finshed = false;
                unfinishedIndex = i;
                break;
            }
        }

        Debug.Log("startup:"+finshed+" ->" + unfinishedIndex);

        dialog.text.text = "";

        // With no groups the loop leaves finshed true, so the final level is requested at once.
        if (finshed)
        {
            scene.service.FinalLevel(scene.totalScore, (FinalLevelMessage m) => {

                // The result dialog shows the total and the server comment; a failed request still
                // arrives here with an empty message.
                scene.attemptLayout.startResultDialog(scene.totalScore, m.lab_op_msg);

                dialog.buttonGroup.SetActive(false);
            });
        }
        else
        {
            // For example, if groups 0 and 1 are finished and group 2 is not, showing page 2
            // closes the dialog and starts group 2 again; any other page shows the swipe tip.
            if (unfinishedIndex == scene.switchControll.curIndex)
            {
                cancel(dialog);
                groups[unfinishedIndex].startExp();
            }
            else
            {
                dialog.text.text = tipString;
            }
        }


    }

    public void cancel(MainSelectDialog dialog) {
        dialog.text.text = "";
        dialog.buttonGroup.SetActive(false);
    }

}
