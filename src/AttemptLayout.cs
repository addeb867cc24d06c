/*
 * Shows one of two dialogs over this layout: a plain tip, or a result text with the score followed
 * by the comment on a new line. Each call activates the layout before it fills and shows the
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttemptLayout : MonoBehaviour
{
    public Dialog tipDialog;
    public Dialog resultDialog;

    private const string resultFormat = "分数: {0}; \n{1}";

    public void startTipDialog(string tip)
    {
        gameObject.SetActive(true);

        tipDialog.text.text = tip;

        tipDialog.gameObject.SetActive(true);
    }

    public void startResultDialog(int score,string comment)
    {
        gameObject.SetActive(true);

        resultDialog.text.text = string.Format(resultFormat,score,comment);

        resultDialog.gameObject.SetActive(true);
    }
}
