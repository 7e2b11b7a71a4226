using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a ScrollRect vertically with the mouse wheel, scaled by frame time and content height.
/// </summary>
public class ScrollRectMover: MonoBehaviour
{
    [SerializeField]
    private float scrollSpeed = 300;

    [SerializeField]
    private ScrollRect _rect;


    void Update()
    {

        Vector2 deltaDelta =  Input.mouseScrollDelta;
        if (deltaDelta != Vector2.zero)
        {
            float windowSize = _rect.content.sizeDelta.y;
            float computeMove = (_rect.scrollSensitivity) * (deltaDelta.y) * Time.deltaTime * scrollSpeed;


            // Dividing by content height turns the move into a normalized step: a move of 4.8 on
            // content 480 high adds 0.01.
            _rect.verticalNormalizedPosition += computeMove / windowSize;
        }
    }
}
