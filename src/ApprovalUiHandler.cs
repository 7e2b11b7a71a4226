/*
 * Shows a scrollable list of pending join requests for the host to approve or reject, with one
 * pooled ApproveUI per request. AppendNewRequest checks the character index, takes a UI from the
 * pool or instantiates one, wires the approve and reject callbacks, and starts a 29-second
 * countdown that rejects the request automatically. Every request leaves through Resolve, which
 * removes the UI from the tracking collections, stops its countdown, returns it to the pool, and
 * hides the menu and lowers the canvas sorting order once no requests remain. Update lays out the
 * active entries again every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ApprovalUiHandler : MonoBehaviour
{
    /// <summary>
    /// Singleton set by the first instance to wake; any later copy destroys itself in Awake.
    /// </summary>
    public static ApprovalUiHandler instance;

    [SerializeField]
    private List<Sprite> thumbnailSprites = new List<Sprite>();

    [SerializeField]
    private HashSet<ApproveUI> uiPool = new HashSet<ApproveUI>();

    [SerializeField]
    private List<ApproveUI> currentRequests = new List<ApproveUI>();

    [SerializeField]
    private RectTransform contentMenu;

    [SerializeField]
    private RectTransform approveRequestAvailableButton;

    [SerializeField]
    private GameObject uiTemplate;

    /// <summary>
    /// Reject callback for each live request, used by CleanUp to reject whatever is still pending.
    /// </summary>
    private Dictionary<ApproveUI, UnityEngine.Events.UnityAction> unresolvedRequests = new Dictionary<ApproveUI, UnityEngine.Events.UnityAction>();

    /// <summary>
    /// Countdown coroutine for each live request, stopped by Resolve so its timer cannot reject the
    /// request a second time.
    /// </summary>
    private Dictionary<ApproveUI, Coroutine> unresolvedRequestsTasks = new Dictionary<ApproveUI, Coroutine>();


    [SerializeField]
    private float elementHeight = 200;

    [SerializeField]
    private float spacing = 20;

    /// <summary>
    /// Index 0 is the canvas order when no requests are pending, and index 1 is the order while any
    /// are shown.
    /// </summary>
    [SerializeField]
    private int[] sortingOrder = new int[2];


    private void Awake()
    {
        if (instance != null)
        {
            GameObject.Destroy(gameObject);
            return;
        }

        instance = this;

        GameObject.DontDestroyOnLoad(gameObject);
        contentMenu.gameObject.SetActive(false);

    }

    

    public void AssignOnClickListener(UnityEngine.Events.UnityAction showClick)
    {
        approveRequestAvailableButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(showClick);
    }

    public void CleanUp()
    {
        approveRequestAvailableButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
        contentMenu.gameObject.SetActive(false);
        approveRequestAvailableButton.gameObject.SetActive(false);

        // Walks backwards because each reject action calls Resolve, which removes that entry from
        // currentRequests during the loop.
        for (int i = currentRequests.Count - 1; i >= 0; i--)
        {
            UnityEngine.Events.UnityAction rejectAction;
            if (unresolvedRequests.TryGetValue(currentRequests[i], out rejectAction))
            {
                rejectAction.Invoke();
            }
            else
            {
                Debug.Log($"This Should not happen");
            }

        }

        
        currentRequests.Clear();
        // Resolve has already stopped each request's countdown; this also stops any other
        // coroutine running on this component.
        StopAllCoroutines();
    }

    public void Update()
    {
        // Stacks entries from the top down: with spacing 20 and height 200, entries sit at y =
        // -20, -240 and -460.
        float offset = -spacing;
        for (int i = 0; i < currentRequests.Count; i++)
        {
            Component elementToUpdate = currentRequests[i];
            elementToUpdate.gameObject.SetActive(true);
            elementToUpdate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, offset);
            offset -= elementHeight + spacing;
        }
    }

    public void Resolve(ApproveUI uiToResolve, bool approved, int approvedCharacterIndex)
    {
        ApproveUI ui = uiToResolve;
        unresolvedRequests.Remove(ui);
        currentRequests.Remove(uiToResolve);

  

        Coroutine task;

        if (unresolvedRequestsTasks.TryGetValue(ui, out task))
        {
            this.StopCoroutine(task);
            unresolvedRequestsTasks.Remove(ui);
        }
        else
        {
            Debug.Log($"This must not happen");
        }

        

        // The UI is hidden and pooled rather than destroyed, so AppendNewRequest can reuse it.
        ui.gameObject.SetActive(false);
        uiPool.Add(ui);
        UpdateContentWindowHeight();

        if (currentRequests.Count == 0)
        {
            contentMenu.gameObject.SetActive(false);
            approveRequestAvailableButton.gameObject.SetActive(false);

            GetComponent<Canvas>().sortingOrder = sortingOrder[0];
        }


    }

    /// <summary>
    /// PresentMenu for individual player approval.
    /// </summary>
    public void AppendNewRequest(int requestId, ref ClientConnectionData data, System.Action<int, bool, int> resolveDelegate)
    {
        // An out-of-range character index is rejected at once with (requestId, false, -1), and no
        // UI is shown.
        if (data.playerCharacterSelection < 0 || data.playerCharacterSelection >= thumbnailSprites.Count)
        {
            resolveDelegate.Invoke(requestId, false, -1);
            return;
        }

        ApproveUI ui = null;

        if (uiPool.Count == 0)
        {
            ui = GameObject.Instantiate(uiTemplate, contentMenu.transform).GetComponent<ApproveUI>();   
        }
        else
        {
            // Takes whichever element the set enumerates first; any pooled UI will do, since
            // InitalizeUI and RegisterButtons reset it.
            HashSet<ApproveUI>.Enumerator poolEnumerator = uiPool.GetEnumerator();
            poolEnumerator.MoveNext();
            ui = poolEnumerator.Current;
            uiPool.Remove(ui);
        }

        ui.InitalizeUI(data.playerName, data.playerCharacterSelection, thumbnailSprites[data.playerCharacterSelection]);
        currentRequests.Add(ui);

        // The reject button and the timeout both use this action, so the caller gets (requestId,
        // false, -1) in either case.
        UnityEngine.Events.UnityAction rejectAction = () =>
        {
            Resolve(ui, false, 0);
            resolveDelegate.Invoke( requestId, false,-1);
        };

        Coroutine automaticTask =  StartCoroutine(AutomaticResolve(rejectAction, ui, Time.time, 29f));
        unresolvedRequestsTasks.Add(ui, automaticTask);

        // Receives the dropdown's value at click time, so the host may approve a different
        // character than the one requested.
        UnityEngine.Events.UnityAction<int> approveAction = (approvedChar) =>
        {
            Resolve(ui, true, approvedChar);
            resolveDelegate.Invoke(requestId, true, approvedChar);
        };

        ui.RegisterButtons(approveAction, rejectAction);

        contentMenu.gameObject.SetActive(true);
        approveRequestAvailableButton.gameObject.SetActive(true);
        unresolvedRequests.Add(ui, rejectAction);

        UpdateContentWindowHeight();

        // Raises the canvas while requests are pending; Resolve restores sortingOrder[0] when the
        // last one is gone.
        GetComponent<Canvas>().sortingOrder = sortingOrder[1];
    }

    private IEnumerator AutomaticResolve(UnityEngine.Events.UnityAction rejectAction, ApproveUI ui, float registrationTime, float timeToWait)
    {
       
        // WaitUntil polls this once per frame, and each poll also refreshes the remaining-seconds
        // label.
        System.Func<bool> waitLogic = () =>
        {
            ui.SetTimerText(timeToWait - (Time.time- registrationTime));
            return Time.time - registrationTime > timeToWait;
        };

        yield return new WaitUntil(waitLogic);
        rejectAction.Invoke();
    }


    private void UpdateContentWindowHeight()
    {
        Vector2 contentSize = contentMenu.sizeDelta;
        // The height covers each element plus a gap above each one and one below the last: 3
        // requests give 200*3 + 20*4 = 680.
        contentSize.y = elementHeight * this.currentRequests.Count + this.spacing * (this.currentRequests.Count + 1);
        contentMenu.sizeDelta = contentSize;
    }




}
