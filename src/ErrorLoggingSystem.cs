/*
 * Shows timed messages on screen from one persistent instance. Each message clones a hidden
 * template row into the container and schedules that clone's destruction, so rows disappear by
 * themselves without any per-frame code.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// On-screen message list: each message gets its own row, removed once its time is up.
/// </summary>
public class ErrorLoggingSystem : MonoBehaviour
{
    public static ErrorLoggingSystem Instance;

    [SerializeField] private TMP_Text messageTemplate;
    [SerializeField] private Transform messageContainer;
    [SerializeField] private float defaultDuration = 3f;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // The template is hidden so that only its clones show, and each clone is activated after
        // its text is set.
        messageTemplate.gameObject.SetActive(false);
    }

    public void AppendErrorMessage(string message) => AppendErrorMessage(message, defaultDuration);

    public void AppendErrorMessage(string message, float durationSeconds)
    {
        TMP_Text row = Instantiate(messageTemplate, messageContainer);
        row.text = message;
        row.gameObject.SetActive(true);
        Destroy(row.gameObject, durationSeconds);
    }
}
