/*
 * Lets the pointer drag this object: pressing while the pointer is over it starts a drag, each
 * move adds the pointer delta to the position, and releasing ends the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableConsoleWindow: MonoBehaviour, IPointerMoveHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    private bool canDrag;
    private bool isDragging;
    public void OnPointerEnter(PointerEventData eventData)
    {
        canDrag = true;
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        if (isDragging)
        {
            transform.position = transform.position + new Vector3(eventData.delta.x, eventData.delta.y, 0);

        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving clears only canDrag, so a drag already in progress continues until pointer up.
        canDrag = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (canDrag && !isDragging)
        {
            isDragging = true;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDragging = false;
    }
}
