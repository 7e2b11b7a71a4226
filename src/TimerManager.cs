/*
 * Keeps one persistent timer display that shows a count of seconds as MM:SS text. Awake keeps the
 * first instance and destroys any later duplicate. AttachUI shows the canvas and makes the timer's
 * visibility follow a game setting. PopulateFields writes the starting length, and PostGameCleanup
 * hides the canvas again.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;
using UnityEngine.Events;
public class TimerManager : MonoBehaviour
{
    public static TimerManager instance;
    [SerializeField] private GameObject timerCanvas;
    [SerializeField] private TMP_Text timerText; //for Per-Local basis synchronization of those external time dependent UI modules
    #region Functions
    public void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
    }
    public void PopulateFields(int gameLength)
    {
        CurretRemainingSeconds((ulong)gameLength);
    }
    public void AttachUI()
    {
        timerCanvas.SetActive(true);
        InGameUIController.Instance.HideTimer(GenericGameSettings.Instance.HideTimer);
        GenericGameSettings.Instance.HideTimerValueChanged.AddListener((oldVal, newVal) =>
        {
            InGameUIController.Instance.HideTimer(newVal);
        });
    }
    public void PostGameCleanup()
    {
        timerCanvas.SetActive(false);
    }
    public void CurretRemainingSeconds(ulong remainingSeconds)
    {
        // For example, 125 seconds gives 2 minutes and 5 seconds, shown as 02:05. Minutes above 99
        // take more than two digits.
        ulong minutes = remainingSeconds / 60;
        ulong seconds = remainingSeconds % 60;

        timerText.text = string.Format("{0:D2}:{1:D2}", minutes, seconds);
    }
    #endregion

}
