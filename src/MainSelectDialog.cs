/*
 * A yes/no dialog for the character. Yes runs Girl.startup. No first shows a confirmation text,
 * and only a second no closes the dialog through Girl.cancel, after which the cycle restarts.
 */
using UnityEngine;

public class MainSelectDialog : Dialog
{
    public Girl girl;

    public GameObject buttonGroup;

    bool firstCancel = true;

    // Start is called before the first frame update
    void Start()
    {
        girl = girl ? girl : GetComponentInChildren<Girl>();
    }

    public void yesClick()
    {
        girl.startup(this);
    }

    public void noClick() { 
        
        if(firstCancel)
        {
            text.text = Girl.cancelString;

            firstCancel = false;

            return;
        }

        firstCancel = true;

        this.girl.cancel(this); 
    }

}
