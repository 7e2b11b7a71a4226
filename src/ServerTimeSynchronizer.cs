/*
 * Runs a game countdown on every peer from networked server time. The server stores the length in
 * gameLength and calls an RPC, after which each peer takes its own server-time reading as the
 * start; clients joining after the start receive the server's start value instead. Update derives
 * remaining seconds every frame and shows them through TimerManager, and on the host triggers the
 * timeout action once time is past. Before the game starts, or while it is starting, the full
 * length is shown.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Events;


public class ServerTimeSynchronizer : NetworkBehaviour
{
    private float currentMachineStartTime;
    public float CurrentStartTime { get { return currentMachineStartTime; } }
    public NetworkVariable<int> gameLength = new NetworkVariable<int>(600, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    private ExecuteOnce gameTerminationSignal;
    private System.Action<ulong> lateJoinSync;

    public void ServerGameStart(int gameLengthSeconds, UnityAction timeoutSignal)
    {
        currentMachineStartTime = NetworkManager.Singleton.ServerTime.TimeAsFloat;
        gameLength.Value = gameLengthSeconds;
        // Each peer, the server included, overwrites the start value with its own ServerTime
        // reading when the RPC runs.
        InitiateTimerRpc();
        // Null until this runs; Update uses it only on the host after the game has started.
        gameTerminationSignal = new ExecuteOnce(() => { timeoutSignal.Invoke(); });
    }

    public void SetGameLength(int gameLength)
    {
        this.gameLength.Value = gameLength;
    }


    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            // Clients joining after the start get the server's recorded start time. Before the
            // start there is nothing to send. The handler is removed again at despawn.
            NetworkManager.OnClientConnectedCallback += lateJoinSync = (id) =>
            {
                if (ServerGameManager.Instance.hasGameStarted.Value)
                {
                    SynchronizeTimeRpc(currentMachineStartTime, RpcTarget.Single(id, RpcTargetUse.Temp));
                }
            };
        }
    }

    public override void OnNetworkDespawn()
    {
        if (lateJoinSync != null) NetworkManager.OnClientConnectedCallback -= lateJoinSync;
    }

    [Rpc(SendTo.SpecifiedInParams)]
    public void SynchronizeTimeRpc(float startTime, RpcParams rpcParams = default)
    {
        currentMachineStartTime = startTime;
    }

    [Rpc(SendTo.Everyone)]
    public void InitiateTimerRpc()
    {
        currentMachineStartTime = NetworkManager.Singleton.ServerTime.TimeAsFloat;
        Debug.Log(NetworkManager.Singleton.ServerTime.TimeAsFloat);
    }

    public void SetTimeInUI(ulong timeRemaining)
    {
        TimerManager.instance.CurretRemainingSeconds(timeRemaining);
    }

    public void Update()
    {
        if(ServerGameManager.Instance.hasGameStarted.Value && !ServerGameManager.Instance.isStarting.Value)
        {
            // Guards against frames where the NetworkManager reference is gone.
            if(!NetworkManager)
            {
                return;
            }
            // Elapsed time is truncated to whole seconds: length 600, start 100.0, now 250.7 gives
            // 600 - 150 = 450.
            int remainingSeconds = gameLength.Value - (int)(NetworkManager.ServerTime.TimeAsFloat - currentMachineStartTime);
            // Fires only on the host once more than the full length has passed, e.g. an elapsed
            // time of 601 gives -1.
            if(IsHost && remainingSeconds < 0)
            {
                gameTerminationSignal.Execute();
            }
                // The clamp stops a negative value from wrapping to a huge number when cast to
                // ulong.
                SetTimeInUI((ulong)(Mathf.Clamp(remainingSeconds, 0, int.MaxValue)));
        }
        else
        {
            SetTimeInUI((ulong)gameLength.Value);
        }
    }
}
