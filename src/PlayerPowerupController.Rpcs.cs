using Unity.Netcode;
using UnityEngine;

public partial class PlayerPowerupController
{
    [Header("Teleport targets")]
    [SerializeField] float teleportRadius = 20f;
    [SerializeField] float teleportHeight = 1.1f;

    /// <summary>
    /// The owner's bar follows its list: each added powerup gets a numbered slot, whose button asks
    /// whether a powerup can run now. Removals are taken out of the bar by ConsumePowerupAt itself.
    /// </summary>
    private void ListOfAquiredPowerups_OnListChanged(NetworkListEvent<int> changeEvent)
    {
        if (changeEvent.Type != NetworkListEvent<int>.EventType.Add) return;
        localUIPowerup.AppendNewPowerup(changeEvent.Index, (PowerupType)changeEvent.Value, () => CanExecutePowerup);
    }

    /// <summary>
    /// The list is written by its owner, so the server hands the new powerup over.
    /// </summary>
    [Rpc(SendTo.Owner)]
    public void AddNewPowerupRpc(PowerupType type)
    {
        listOfAquiredPowerups.Add((int)type);
    }

    /// <summary>
    /// Every peer plays the ring; the server spawns the type's executor under this player, owned by
    /// it, and starts it on server time. The owner waits to run the next one.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    public void ShowPowerupRingRpc(PowerupType type, Color color)
    {
        StartCoroutine(AnimatePowerupRing(color));
        if (IsOwner) StartCoroutine(AllowPowerupExecution());

        if (!IsServer) return;

        GameObject executorObj = Instantiate(_powerupsList.GetPowerupExecutor(type), transform.position, transform.rotation);
        PowerupExecuter executor = executorObj.GetComponent<PowerupExecuter>();

        // Teleporting executors get their destination before they spawn.
        Vector3 target = new Vector3(Random.Range(-teleportRadius, teleportRadius), teleportHeight, Random.Range(-teleportRadius, teleportRadius));
        if (executor is TeleportPowerupExecutor teleport) teleport.SetTargetTeleport(target);
        if (executor is GaurdianAngleExecutor gaurdian) gaurdian.SetTargetTeleport(target);

        float now = NetworkManager.ServerTime.TimeAsFloat;
        executor.InitPowerup(now, timeToWaitBeforePowerupActivation);
        executor.InitPowerupInternal(now);

        NetworkObject executorNetObj = executorObj.GetComponent<NetworkObject>();
        executorNetObj.SpawnWithOwnership(OwnerClientId);
        executorNetObj.TrySetParent(transform, false);

        SchedulePowerupDeletionRpc(type, executorNetObj);
    }

    /// <summary>
    /// The owner keeps the type in use until the executor cleans up.
    /// </summary>
    [Rpc(SendTo.Owner)]
    void SchedulePowerupDeletionRpc(PowerupType type, NetworkObjectReference executorRef)
    {
        if (!executorRef.TryGet(out NetworkObject executorNetObj)) return;
        activatedPowerups[type] = executorNetObj;
        StartCoroutine(SchedulePowerupDeletion(type, executorNetObj));
    }
}
