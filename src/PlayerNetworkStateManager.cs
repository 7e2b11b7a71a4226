/*
 * Holds the networked state of one player (dead, invincible, selected player type, speed) and
 * shows or hides a protective-layer object on other players' copies. At spawn the server seeds
 * invincibility from ServerGameManager and the selection index from the owner's client id. Every
 * peer then hooks the settings toggle and the IsInvincible and IsDead changes, each recomputing
 * visibility as setting AND alive AND invincible. Only the owner writes Speed, once per frame,
 * from its rigidbody.
 */
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Events;

public class PlayerNetworkStateManager : NetworkBehaviour
{
    public NetworkVariable<bool> IsDead = new (false);
    public NetworkVariable<bool> IsInvincible = new (true);
    public NetworkVariable<int> playerSelectionIndex = new (0);
    public NetworkVariable<float> Speed = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    public PlayerType PlayerType => (PlayerType)playerSelectionIndex.Value;
    public bool IsSpectator => playerSelectionIndex.Value == (int)PlayerType.SPECTATOR;
    public bool IsSmiler => playerSelectionIndex.Value == (int)PlayerType.SMILER;
    /// <summary>
    /// Spectators and smilers count as not killable; every other player type is killable.
    /// </summary>
    public bool IsKillable()
    {
        return !(IsSpectator || IsSmiler);
    }
    public bool IsSelf => IsOwner;
    public bool IsAlive => !IsDead.Value;
    /// <summary>
    /// Stored so the same delegate instance can be passed to RemoveListener at despawn; a new
    /// lambda would not match the registered one.
    /// </summary>
    private UnityAction<bool, bool> protectiveLayersSettingListener;

    /// <summary>
    /// Called on network spawn; The active player/client as well as the remote players
    /// </summary>
    public override void OnNetworkSpawn()
    {
        // These variables use the default server write permission, so only the server assigns
        // them.
        if (IsServer){
            IsInvincible.Value = ServerGameManager.Instance.playersInvincible.Value;
            playerSelectionIndex.Value = ServerPlayerStatsController.instance.ClientIdToSelection(GetComponent<NetworkObject>().OwnerClientId);
        }
        if (GenericGameSettings.Instance) 
        {
            // Removed again at despawn.
            GenericGameSettings.Instance.ShowProtectiveLayersValueChanged.AddListener(protectiveLayersSettingListener = (bool oldVal, bool newVal) => {
                ShowProtectiveLayers(newVal && IsAlive && IsInvincible.Value); 
                });
            // The listener only reacts to later changes, so the current combination is applied
            // once here.
            ShowProtectiveLayers(GenericGameSettings.Instance.ShowProtectiveLayers && IsAlive && IsInvincible.Value);
        }
        IsInvincible.OnValueChanged += (bool oldVal, bool newVal) => {
            ShowProtectiveLayers(GenericGameSettings.Instance && GenericGameSettings.Instance.ShowProtectiveLayers && newVal && IsAlive); 
        };
        IsDead.OnValueChanged += (bool oldVal, bool newVal) => {
            ShowProtectiveLayers(!newVal && GenericGameSettings.Instance && GenericGameSettings.Instance.ShowProtectiveLayers && IsInvincible.Value); 
        };
    }
    public override void OnNetworkDespawn()
    {
        if (GenericGameSettings.Instance) GenericGameSettings.Instance.ShowProtectiveLayersValueChanged.RemoveListener(protectiveLayersSettingListener);
    }
    public void ShowProtectiveLayers(bool shouldShow){
        // The owner never sees its own layer, and non-killable players never get it toggled.
        if(IsOwner || !IsKillable())
            return;
        GetComponent<PlayerObjectManager>().protectiveLayer.SetActive(shouldShow);
    }

    /// <summary>
    /// Clients reach this through RequestInvinciblityRpc, which executes on the server where the
    /// guard passes.
    /// </summary>
    public void SetIsInvincible(bool isInvincible){
        if(!IsServer) return;
        IsInvincible.Value = isInvincible;
    }
    [Rpc(SendTo.Server)]
    public void RequestInvinciblityRpc(bool isInvincible){
        SetIsInvincible(isInvincible);
    }

    public void RequestRevivePlayer(){
        GetComponent<PlayerObjectManager>().ServerRespawnPlayer();
    }
    
    public void Update()
    {
        // Speed is owner-writable, so only the owner samples its velocity; other peers read the
        // replicated value.
        if(IsOwner) Speed.Value = GetComponent<Rigidbody>().velocity.magnitude;
    }
}
