/*
 * Casts from the main camera's view each frame to highlight Interactable objects, which are
 * unhighlighted again at the end of the frame. Doors and keys can be touched in three ways: by
 * holding interact during the per-frame cast, through the InteractPressed event, or by a touch
 * that begins on them, which casts through its screen point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerRayCaster : MonoBehaviour
{
    [Header("Comps")]
    private Transform aimTransform;
    [SerializeField] private LocalPlayerInput playerInput;
    [Header("Raycast")]
    [SerializeField] private float RaycastDistance = 2;
    [SerializeField] private LayerMask raycastMask;
    private int currentHits;
    private RaycastHit[] hits;
    private void Awake()
    {
        // RaycastNonAlloc fills at most these 10 entries and drops any further hits.
        hits = new RaycastHit[10];
        playerInput = GetComponent<LocalPlayerInput>();
        playerInput.InteractPressed.AddListener(RaycastAction);
    }
    private void TestRaycast()
    {
        if (!aimTransform) aimTransform = Camera.main.transform;
        currentHits = Physics.RaycastNonAlloc(aimTransform.position, aimTransform.forward, hits, RaycastDistance, raycastMask);
        for (int i = 0; i < currentHits; i++)
        {
            RaycastHit hit = hits[i];
            Interactable interactable = hit.transform.GetComponent<Interactable>();
            if (interactable != null)
            {
                interactable.Highlight();
                // While interact is held, hit objects are touched again on every frame, not once.
                if (playerInput.IsPressingInteract)
                    InteractWithHit(hit);
            }
        }

        if (currentHits > 0)
        {
            // The whole shared buffer is passed, so stale entries from earlier casts beyond
            // currentHits are unhighlighted too; empty entries are skipped by the transform check.
            StartCoroutine(Unhighlight(hits));
        }
    }
    private void RaycastAction()
    {
        if (!aimTransform) aimTransform = Camera.main.transform;
        // Each object along the ray is touched, not only the nearest.
        RaycastHit[] hits = Physics.RaycastAll(aimTransform.position, aimTransform.forward, RaycastDistance, raycastMask);
        TouchInteractable(hits);
    }

    private void TouchInteractable(RaycastHit[] hits)
    {
        foreach (RaycastHit hit in hits)
        {
            InteractWithHit(hit);
        }
    }

    private void InteractWithHit(RaycastHit hit)
    {
        // One object can carry both components, in which case both are touched.
        NetworkedDoor door = hit.transform.GetComponent<NetworkedDoor>();
        if (door != null)
        {
            door.TouchDoor();
        }

        NetworkedKey key = hit.transform.GetComponent<NetworkedKey>();
        if (key != null)
        {
            key.TouchKey(GetComponent<PlayerObjectManager>());
        }
    }

    IEnumerator Unhighlight(RaycastHit[] lastHits)
    {
        // Highlights set in Update remain through this frame's rendering and are cleared
        // afterward, so an object stays lit only while it is hit each frame.
        yield return new WaitForEndOfFrame();
        foreach (RaycastHit item in lastHits)
        {
            if (item.transform)
            {
                Interactable hint = item.transform.GetComponent<Interactable>();
                if (hint != null)
                {
                    hint.UnHighlight();
                }
            }
        }
    }

    private void TestTouch()
    {
        if (!aimTransform) aimTransform = Camera.main.transform;
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began)
            {
                MobikeRaycastAction(touch.position);
            }
        }
    }
    private void MobikeRaycastAction(Vector3 pos)
    {
        // The touch ray reaches 0.5 farther than the aim ray.
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(pos), RaycastDistance + 0.5f, raycastMask);
        TouchInteractable(hits);
    }
    public void Update()
    {
        TestRaycast();
        TestTouch();
    }
    void OnDrawGizmos()
    {
        if (aimTransform)
            Debug.DrawLine(aimTransform.position, aimTransform.position + aimTransform.forward * RaycastDistance);
    }
}
