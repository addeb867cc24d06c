/*
 * Links a Toggle on the same object to a target object. Switching the toggle shows or hides the
 * target and plays clip A through the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CollapseController : MonoBehaviour
{
    public GameObject collapseObject;
    public MainScene scene;

    public UnityAction onValueChanged { get; set; }

    void Start()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(collapse);

        scene = scene ? scene : FindObjectOfType<MainScene>();
    }

    void Update()
    {
        
    }

    private void collapse(bool isOn)
    {
        collapseObject?.SetActive(isOn);

        scene.playAudio(MainScene.AudioClipCode.A);
    }

}
