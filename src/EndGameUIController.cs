/*
 * Drives the full-screen overlay that opens and closes a round. Whenever a scene loads, the canvas
 * is re-pointed at the main camera and the background shader's "_CurrentScroll" value is animated
 * from -1 to 1. PlayEndAnimation, reached over the network through EndGameUIServerController,
 * shows a message, fades it in while the scroll moves back to -0.1, holds for a second, then fades
 * the text out and scrolls on to -1. Both animations write the same material property, so if they
 * overlap, whichever coroutine runs last in a frame sets the value.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndGameUIController : MonoBehaviour
{
    public static EndGameUIController Instance;
    [SerializeField] private TextMeshProUGUI endText;
    [SerializeField] private Image endEffectBackground;

    /// <summary>
    /// The camera is bound before the singleton check, so any copy of this component still attaches
    /// its canvas; only the first one becomes Instance.
    /// </summary>
    void Awake()
    {
        UpdateCam();
        if (Instance != null) { return; }
        Instance = this;
    }

    /// <summary>
    /// Starts fully hidden: transparent white text and a scroll of 1, which is also where
    /// StartEffect's sweep ends.
    /// </summary>
    void ResetValues()
    {
        endText.color = new Color(1, 1, 1, 0);
        endEffectBackground.material.SetFloat("_CurrentScroll", 1);
    }

    /// <summary>
    /// Runs after Awake, so ServerGameManager.Instance must already exist. Each of the three hooks
    /// re-binds the canvas, because Camera.main can change when scenes change; only Unity's own
    /// sceneLoaded also replays the opening sweep.
    /// </summary>
    public void Start()
    {
        ResetValues();
        ServerGameManager.Instance.sceneLoad.AddListener(() => { UpdateCam(); });
        ServerGameManager.Instance.sceneUnload.AddListener(() => { UpdateCam(); });
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += delegate (UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            UpdateCam();
            StartCoroutine(StartEffect());
        };
    }

    public void UpdateCam()
    {
        //the camera here changes
        GetComponent<Canvas>().worldCamera = Camera.main;
        // Puts the canvas just in front of whichever camera is now main.
        GetComponent<Canvas>().planeDistance = 0.4f;
    }


    public void PlayEndAnimation(string message)
    {
        endText.text = message;
        StartCoroutine(EndEffect());
    }

    /// <summary>
    /// Sweeps the scroll linearly from -1 to 1 over about one second of frame time. The loop ends
    /// once the sum reaches 1 without writing a final value, so it stops just short of 1.
    /// </summary>
    IEnumerator StartEffect()
    {

        float timeAccumulator = 0;

        while (timeAccumulator < 1)
        {
            float value = Mathf.Lerp(-1, 1, timeAccumulator);
            endEffectBackground.material.SetFloat("_CurrentScroll", value);
            timeAccumulator += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// The first loop fades alpha from 0 to 1 while the scroll goes from 1 to -0.1, and the exact
    /// end values are then written in. In the last loop the fade uses the raw time, so it reaches 0
    /// after one second and Lerp clamps it there, while the scroll uses time / 2 and takes two
    /// seconds: at t = 1 alpha is 0 and scroll is -0.55.
    /// </summary>
    IEnumerator EndEffect()
    {
        float timeAccumulator = 0;

        while (timeAccumulator < 1)
        {

            endText.color = new Color(1, 1, 1, timeAccumulator);
            float value = Mathf.Lerp(1, -0.1f, timeAccumulator);
            endEffectBackground.material.SetFloat("_CurrentScroll", value);
            timeAccumulator += Time.deltaTime;
            yield return null;
        }

        endText.color = Color.white;
        endEffectBackground.material.SetFloat("_CurrentScroll", -0.1f);

        yield return new WaitForSeconds(1f);

        timeAccumulator = 0;
        while (timeAccumulator < 2)
        {
            float fadeValue = Mathf.Lerp(1, 0, timeAccumulator);
            endText.color = new Color(1, 1, 1, fadeValue);
            float scrollValue = Mathf.Lerp(-0.1f, -1, timeAccumulator / 2);
            endEffectBackground.material.SetFloat("_CurrentScroll", scrollValue);
            timeAccumulator += Time.deltaTime;
            yield return null;
        }
    }
}
