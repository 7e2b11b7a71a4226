using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the console log scrolled to its newest line and eases the window towards the height it
/// was last given, on top of its authored size.
/// </summary>
public class ConsoleWindowSizeController : MonoBehaviour
{
    public static ConsoleWindowSizeController instance;

    [SerializeField] private ScrollRect logScroll;
    [SerializeField] private RectTransform window;
    [SerializeField] private float resizeSpeed = 10f;

    private Vector2 authoredSize;
    private Vector2 destinationHeight;

    private void Awake()
    {
        instance = this;
        authoredSize = window.sizeDelta;
    }

    public void ResetScroll()
    {
        // 0 is the bottom of the log, where the newest output is.
        logScroll.verticalNormalizedPosition = 0;
    }

    public void SetDestinationHeight(Vector2 height)
    {
        destinationHeight = height;
    }

    private void Update()
    {
        Vector2 target = authoredSize + new Vector2(0, destinationHeight.y);
        window.sizeDelta = Vector3.Lerp(window.sizeDelta, target, resizeSpeed * Time.deltaTime);
    }
}
