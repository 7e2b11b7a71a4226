/*
 * Lets a spectator cycle a Cinemachine camera among the player objects found when Start runs.
 * Start spawns a follower that the camera follows and the cycle UI, then wires Spectator input to
 * cycling and aiming. Cycle steps the index with wrap-around and calls itself to skip unsuitable
 * targets, giving up after as many skips as there are targets. DestroyProbe removes the spawned
 * objects together with this one.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using Unity.Netcode;
using TMPro;
using UnityEngine.InputSystem;

public class SpectateController : MonoBehaviour
{
    [SerializeField] CinemachineVirtualCamera _spectacteVcam;
    [SerializeField] GameObject controlledFollowerPrefab;
    [SerializeField] GameObject mobileCycleUIPrefab;
    [SerializeField] FollowTarget controlledFollowerInstnace;
    [SerializeField] GameObject spectateArrowUI;
    [SerializeField] int currentIndex;
    [SerializeField] bool Debug;
    [SerializeField] Vector2 clampRange = new Vector2(-60f, 60f);
    [SerializeField] List<Transform> followDistantions = new List<Transform>();
    [SerializeField] SpectateInput spectateInput;

    /// <summary>
    /// Created here rather than in Start because Start subscribes to these actions. It is created
    /// once, so enabling again keeps those subscriptions.
    /// </summary>
    private void OnEnable()
    {
        // Enable the "Spectator" Action Map
        spectateInput ??= new SpectateInput();
        spectateInput.Spectator.Enable();
    }

    private void OnDisable()
    {
        spectateInput.Spectator.Disable();
    }

    void Start()
    {
        controlledFollowerInstnace = Instantiate(controlledFollowerPrefab, transform.position, Quaternion.identity).GetComponent<FollowTarget>();
        spectateArrowUI = Instantiate(mobileCycleUIPrefab);
        // The camera follows the follower's first child, while Cycle points LookAt at the chosen
        // player itself.
        _spectacteVcam.Follow = controlledFollowerInstnace.transform.GetChild(0);
        foreach (var item in FindObjectsByType<PlayerMovement>(FindObjectsSortMode.None))
        {
            followDistantions.Add(item.transform);
        }

        System.Action<InputAction.CallbackContext> aimAction = (ctx) =>
        {
            // Canceled is also forwarded, so the follower gets the last value when the input
            // stops.
            controlledFollowerInstnace.GetComponent<FollowTarget>().UpdateAimValue(ctx.ReadValue<Vector2>());
        };

        // Only started is hooked, so each press moves exactly one step.
        spectateInput.Spectator.CameraCycleForward.started += ctx => Cycle(0, true);
        spectateInput.Spectator.CameraCycleBackward.started += ctx => Cycle(0, false);
        spectateInput.Spectator.MouseRotation.started += aimAction;
        spectateInput.Spectator.MouseRotation.performed += aimAction;
        spectateInput.Spectator.MouseRotation.canceled += aimAction;
        // The index is advanced before use, so with currentIndex 0 and three players the first
        // candidate is index 1.
        Cycle(0);
    }

    private void Cycle(int currentTrial, bool forward = true)
    {
        if (followDistantions.Count == 0) return;

        if (forward)
        {
            currentIndex = (currentIndex + 1) % followDistantions.Count;
        }
        else
        {
            // C# keeps the dividend's sign, so index 0 with 3 targets gives -1, which the next
            // check turns into 2.
            currentIndex = (currentIndex - 1) % followDistantions.Count;
        }

        if (currentIndex < 0)
        {
            currentIndex = followDistantions.Count + currentIndex;
        }

        var target = followDistantions[currentIndex];


        // The check runs after the index moves, so Count consecutive skips end the search with a
        // logged error.
        if (currentTrial == followDistantions.Count)
        {
            ErrorLoggingSystem.Instance.AppendErrorMessage("No spectate targets found.", 4f);
            return;
        }
        else if (target == null)
        {
            Cycle(currentTrial + 1, forward);
            return;
        }


        var networkObj = target.GetComponent<PlayerNetworkStateManager>();
        if (!Debug)
        {
            // Skips players owned locally, dead, spectating or lacking the component; Debug turns
            // this filter off.
            if (!networkObj || networkObj.IsOwner || !networkObj.IsAlive || networkObj.IsSpectator)
            {
                // Skip spectating self if needed
                Cycle(currentTrial + 1, forward);
                return;
            }
        }

        _spectacteVcam.LookAt = target;
        controlledFollowerInstnace.SetFollowTarget(target);
        // The name label is updated only when the component exists, which in Debug mode it may
        // not.
        if (networkObj) spectateArrowUI.GetComponent<SpectatorUIButtons>().SetNewPlayerName(ServerPlayerStatsController.instance.ClientIdToNameAllCLients(networkObj.OwnerClientId));
    }

    public void DestroyProbe()
    {
        Destroy(controlledFollowerInstnace.gameObject);
        Destroy(spectateArrowUI);
        Destroy(gameObject);
    }
}
