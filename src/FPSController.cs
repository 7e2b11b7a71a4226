/*
 * Persistent FPS counter. Each frame, Update adds the instantaneous rate to a short history and
 * works out an exponentially weighted average. A coroutine copies that value to the UI text every
 * updateInterval seconds, and GenericGameSettings decides whether the text is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FPSController : MonoBehaviour
{
    public static FPSController Instance;

    [Header("UI Text Component")]
    [SerializeField] private Text fpsText;

    [Header("FPS Counter Props")]
    [SerializeField] private int fpsBufferSize = 10;
    /// <summary>
    /// Each older frame counts this much less than the one after it; values below 1 favour recent
    /// frames.
    /// </summary>
    [SerializeField] private float weightDecay = 0.9f;
    [SerializeField] private float updateInterval = 0.5f;

    private int currentFPSReading;


    /// <summary>
    /// Newest reading is at the front and the list holds at most fpsBufferSize entries.
    /// </summary>
    LinkedList<int> currentListOfFrames;




    /// <summary>
    /// Only the first instance survives and persists across scene loads; later copies destroy their
    /// whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this);
        currentListOfFrames = new LinkedList<int>();
    }

    private void Start()
    {
        GenericGameSettings.Instance.ShowFPSValueChanged.AddListener((oldVal, newVal) =>
        {
            fpsText.enabled = newVal;
        });

        fpsText.enabled = GenericGameSettings.Instance.ShowFPS;
        StartCoroutine(AutoUpdateFPSText());
    }

    IEnumerator AutoUpdateFPSText()
    {
        while (true)
        {
            fpsText.text = currentFPSReading.ToString();
            yield return new WaitForSeconds(updateInterval);
        }
    }

    private void Update()
    {

        // Truncated to whole frames per second: a delta of 0.0167 s gives 59.
        int frameReading = (int)(1 / Time.deltaTime);

        currentListOfFrames.AddFirst(frameReading);

        if (currentListOfFrames.Count > fpsBufferSize)
        {
            currentListOfFrames.RemoveLast();
        }

        float accumulatorFPS = 0;
        float accumulatorTMP = 0;
        // Weights are applied newest first. With readings [60, 30] and decay 0.9 this gives (60*1
        // + 30*0.9) / (1 + 0.9) = 87 / 1.9 ≈ 45.8, which rounds to 46.
        float diminishingDecay = 1; // 1, 0.9, 0.81

        foreach(int val in currentListOfFrames)
        {
            accumulatorFPS += (val * diminishingDecay);
            accumulatorTMP += diminishingDecay;
            diminishingDecay *= weightDecay;
        }

        if (accumulatorTMP > 0)
        {
            int weightedFps = Mathf.RoundToInt(accumulatorFPS / accumulatorTMP);
            currentFPSReading = weightedFps;
        }
    }
}
