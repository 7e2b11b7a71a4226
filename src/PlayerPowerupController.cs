/*
 * Holds a player's acquired powerups and lets the owner use them with number keys. The server
 * grants a powerup through Server_NewPowerupAquired after checking role compatibility and per-role
 * caps. ConsumePowerupAt removes the entry, reserves its type in activatedPowerups, blocks further
 * use until AllowPowerupExecution reopens it, and shows the colored ring. SchedulePowerupDeletion
 * waits for the executor's cleanup signal, frees the type, and later asks the server to despawn
 * the executor object.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public partial class PlayerPowerupController : NetworkBehaviour
{
    [Header("Components")]
    [SerializeField] Transform _powerupEffect;
    [SerializeField] PowerupsList _powerupsList;
    [SerializeField] GameObject powerupExecutorPrefab;

    [Header("Time")]
    [SerializeField] float timeToWaitBeforePowerupActivation = 1f;
    [SerializeField] float powerupRevealTime = 0.5f, powerupHideTime = 1f;
    [SerializeField] float cleanupAfter = 5f;

    [Header("UI Stuff")]
    [SerializeField] GameObject powerupUIPrefab;

    [Header("Runtime Variables")]
    [SerializeField] bool CanExecutePowerup = true;
    [Header("Debug flags")]
    [SerializeField] bool debug;
    [SerializeField] bool IsSystemBlocked;

    [SerializeField] PowerupUIManager localUIPowerup;

    /// <summary>
    /// Stores PowerupType values as ints in acquisition order. Slot i is triggered by
    /// listOfKeys[i].
    /// </summary>
    [SerializeField] NetworkList<int> listOfAquiredPowerups;

    /// <summary>
    /// Ten slots: keys 1 to 9, then 0.
    /// </summary>
    KeyCode[] listOfKeys = new KeyCode[] {
        KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5,
        KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0
    };

    /// <summary>
    /// Keyed by type, so only one powerup of each type can be active at a time.
    /// </summary>
    Dictionary<PowerupType, NetworkObject> activatedPowerups;

    public void Awake()
    {
        // Built in Awake so it exists before network spawn. Only the owner can write to it, which
        // is why consumption runs on the owner.
        listOfAquiredPowerups = new NetworkList<int>(null, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

        activatedPowerups = new Dictionary<PowerupType, NetworkObject>();
    }

    public override void OnNetworkSpawn()
    {
        if (IsOwner)
        {
            GetComponent<PlayerNetworkStateManager>().IsDead.OnValueChanged += (old, isDead) =>
            {
                // While the player is alive IsSystemBlocked is set true and the UI is shown. On
                // death the UI is hidden.
                var isAlive = isDead == false;
                localUIPowerup.gameObject.SetActive(isAlive);
                IsSystemBlocked = isAlive;
            };

            localUIPowerup = Instantiate(powerupUIPrefab).GetComponent<PowerupUIManager>();
            localUIPowerup.InitUI(this);

            listOfAquiredPowerups.OnListChanged += ListOfAquiredPowerups_OnListChanged;
        }
    }

    public void Update()
    {
        // Runs on every instance, but ConsumePowerupAt rejects non-owners.
        if (listOfAquiredPowerups.Count > 0)
        {
            int count = listOfAquiredPowerups.Count;

            for (int i = 0; i < count; i++)
            {
                if (Input.GetKeyDown(listOfKeys[i]) == true)
                {
                    // After one successful consumption CanExecutePowerup is false, so other keys
                    // pressed in the same frame are refused.
                    ConsumePowerupAt(i);
                }
            }
        }
    }
    // Will the Server check If the player is able to hold this powerup
    public void Server_NewPowerupAquired(PowerupType type)
    {
        if (IsPowerupCompitable(type) == false)
        {
            return;
        }
        var stateMgr = GetComponent<PlayerNetworkStateManager>();

        var count = listOfAquiredPowerups.Count;

        // A player who is both killable and the smiler must pass both caps. For example, a cap of
        // 3 with 3 held drops the grant silently.
        if (stateMgr.IsKillable() && count >= ServerGameManager.Instance.playersMaxPowerupCount)
        {
            return;
        }

        if (stateMgr.IsSmiler && count >= ServerGameManager.Instance.smilerMaxPowerupCount)
        {
            return;
        }

        AddNewPowerupRpc(type);
    }

    IEnumerator SchedulePowerupDeletion(PowerupType type, NetworkObject executorObj)
    {
        var executor = executorObj.GetComponent<PowerupExecuter>();

        // The executor signals when it is done. Removing the type then allows the same powerup to
        // be used again, while the object stays for cleanupAfter seconds (5 by default) before it
        // is despawned.
        yield return new WaitUntil(() => executor.cleanUpSignalFired == true);

        activatedPowerups.Remove(type);

        yield return new WaitForSeconds(cleanupAfter);

        DestroyPowerupObjectRpc(executorObj);
    }

    [Rpc(SendTo.Server)]
    void DestroyPowerupObjectRpc(NetworkObjectReference objRef)
    {
        if (objRef.TryGet(out NetworkObject obj))
        {
            // Passing true also destroys the object after despawning it.
            obj.Despawn(true);
        }
    }

    IEnumerator AllowPowerupExecution()
    {
        // With the defaults (1 + 1), execution is allowed again 2 seconds after this starts, which
        // matches the ring's hold and fade-out.
        yield return new WaitForSeconds(timeToWaitBeforePowerupActivation + powerupHideTime);

        CanExecutePowerup = true;
    }

    IEnumerator AnimatePowerupRing(Color colorToDisplay)
    {
        // Forces full alpha so the list's color is never drawn partly transparent.
        colorToDisplay.a = 1f;

        // Accessing .material gives this renderer its own instance, so the tint affects only this
        // ring.
        var mat = _powerupEffect.GetComponent<MeshRenderer>().material;
        _powerupEffect.gameObject.SetActive(true);
        mat.SetColor("_Color", colorToDisplay);
        mat.SetFloat("_Visibility", 0);

        // The fade-in is not awaited, so the wait below runs alongside it. With a 0.5s reveal and
        // a 1s wait, the ring stays fully visible for 0.5s before it fades out.
        mat.DOFloat(1f, "_Visibility", powerupRevealTime).SetEase(Ease.InCubic);

        yield return new WaitForSeconds(timeToWaitBeforePowerupActivation);

        yield return mat.DOFloat(0, "_Visibility", powerupHideTime).SetEase(Ease.OutCubic).WaitForCompletion();
    }
    public bool IsPowerupCompitable(PowerupType type)
    {
        if (debug == true)
        {
            return true;
        }

        var isSmiler = GetComponent<PlayerNetworkStateManager>().IsSmiler;
        // Non-smilers may hold everything except wall vision. Smilers may hold only the four types
        // listed, and any type not named in the switch falls through to true.
        if(isSmiler == false)
        {
            if(type == PowerupType.WALL_VISION)
            {
                return false;
            }
        }
        else
        {
            switch(type)
            {
                case PowerupType.SPEED_BOOST:
                case PowerupType.RANDOM_TELEPORT:
                case PowerupType.MAP:
                case PowerupType.WALL_VISION:
                    return true;
                case PowerupType.GAURDIAN_ANGLE:
                case PowerupType.RESPAWN_TEAMMATE:
                case PowerupType.TEMP_SHIELD:
                    return false;
            }
        }
        return true;
    }
    public bool ConsumePowerupAt( int powerupIndex, bool force = false)
    {
        if(CanExecutePowerup == false || IsOwner == false)
        {
            return false;
        }

        // An out-of-range index returns false without changing anything.
        if (powerupIndex >= 0 && powerupIndex < listOfAquiredPowerups.Count)
        {
            var type = (PowerupType)listOfAquiredPowerups[powerupIndex];
            if (force == false && IsConsumable(type) == false)
            {
                return false;
            }
            //check if the the same type powerup is not active
            if (activatedPowerups.ContainsKey(type))
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Powerup in use. Wait for it to finish.", 3f);
                return false;
            }

            // The UI entry is removed at the same index before the network list shifts.
            localUIPowerup.DeleteIndex(powerupIndex);

            listOfAquiredPowerups.RemoveAt(powerupIndex);
            // Reserves the type with a null value until the executor exists. The ContainsKey check
            // above already counts this as active.
            activatedPowerups[type] = null;

            // Stays false until AllowPowerupExecution sets it back to true.
            CanExecutePowerup = false;

            ShowPowerupRingRpc(type, _powerupsList.GetColor(type));
            return true;
        }
        return false;
    }

    [Rpc(SendTo.Owner)]
    public void ToOwnerConsumePowerupAtRpc(int index)
    {
        // Forcing skips only the consumable check. The owner, CanExecutePowerup and in-use checks
        // still apply.
        ConsumePowerupAt(index, true);
    }

    public bool ServerConsumeLifePowerup()
    {
        for (int i = 0; i < listOfAquiredPowerups.Count; i++)
        {
            var item = listOfAquiredPowerups[i];
            // Revive
            if (item == 0)
            {
                // Returns true once the RPC is sent, whether or not the owner's consumption
                // succeeds. Only the first match is used.
                ToOwnerConsumePowerupAtRpc(i);
                return true;
            }
        }
        return false;
    }

    bool IsConsumable(PowerupType type)
    {
        // NULL is the only type that cannot be consumed.
        if(type == PowerupType.NULL)
        {
            return false;
        }

        return true;
    }
}
