/*
 * Holds scene-wide references and state for the lab scene. Awake takes the DataContainer singleton
 * and returns to scene 0 when no lab parameters are loaded. Otherwise it adds the HTTPService and
 * starts copying log messages into an on-screen error panel. The running total score is kept only
 * in the score Text, and playAudio maps clip codes to the configured clips.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Data;
using LitJson;
using Core;
using UnityEngine.SceneManagement;
using Core.Data.Loaders;

public class MainScene : MonoBehaviour
{    

    public HTTPService service;

    public DataContainer dataContainer;

    public AudioSource audioSource;
    public AudioClip[] audioClips;

    public SwitchControll switchControll;

    public Text score;

    public Dialog dialog;

    public RectTransform mcDraggingParent;

    public Sprite[] materials;

    [SerializeField]
    public Theme[] themes;

    public AttemptLayout attemptLayout;

    public GameObject errorLog;

    public Text errorPrinter;

    public enum AudioClipCode
    {
        A,B,C,D,
    }

    public MaterialDatabase materialParam(int index) {
        Debug.Log(index);
        return dataContainer.materialParam(index); 
    }

    public Lab labParam { get { return dataContainer.labParam; } }

    public int totalScore {
        
        // The text is the only storage for the score, so it must hold a plain integer; int.Parse
        // throws otherwise.
        get { return int.Parse(score.text); } 
        
        set { score.text = value.ToString(); }         
    }

    private void Awake()
    {
        dataContainer = DataContainer.get();

        if (labParam == null)
        {
            // Returning here skips creating the service and the log hook.
            SceneManager.LoadScene(0);
            return;
        }

        service = gameObject.AddComponent<HTTPService>();

        switchControll = switchControll ? switchControll : FindObjectOfType<SwitchControll>();

        Application.logMessageReceived += addLog;
    }

    public void finalSettle()
    {

    }

    public void tip(string tip)
    {
        dialog.text.text = tip;

        dialog.gameObject.SetActive(true);
    }

    private void addLog(string output, string stack, LogType type) {

        if (!errorPrinter)
            return;


        // Each message is appended with its stack trace and followed by a blank line.
        errorPrinter.text += output + "\n" + stack +"\n\n";
    }

    public void toogleLog()
    {
        if (!errorLog)
            return;

        errorLog.SetActive(!errorLog.activeSelf);
    }
    

    public void playAudio(AudioClipCode audioClipCode) {

        if (audioClips == null || audioClips.Length == 0)
            return;

        AudioClip audioClip;
        
        // A code past the end of audioClips falls back to the first clip; with two clips, code C
        // (2) plays audioClips[0].
        if ((int) audioClipCode >= audioClips.Length)
        {
            audioClip = audioClips[0];
        }else
            audioClip = audioClips[(int)audioClipCode];

        audioSource.clip = audioClip;

        audioSource.Play();
    }

}
