using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour
{
    public Text text;

    // Start is called before the first frame update
    void Start()
    {
        // Clicks land only where the dialog image's alpha is at least 0.5, so transparent corners
        // let clicks through.
        GetComponent<Image>().alphaHitTestMinimumThreshold = 0.5f;

        text = text ? text : GetComponentInChildren<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
