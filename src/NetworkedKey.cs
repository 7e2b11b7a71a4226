/*
 * Defines the three key tiers and the networked pickup. A local touch is checked, then sent to the
 * server. The server records the key's ID and type with ServerGameManager and despawns the object.
 */
using Unity.Netcode;
using UnityEngine;

public enum KeyType
{
    bronze = 0,
    silver = 1,
    gold = 2
}

public class NetworkedKey : NetworkBehaviour
{
    [SerializeField] private int keyType;
    [SerializeField] private int keyID;
    [SerializeField] bool IsInteractable = true;

    public int KeyType { get => keyType; set => keyType = value; }
    public int KeyID { get => keyID; set => keyID = value; }

    /// <summary>
    /// Refuses the touch if the toucher has a PlayerSmiler component or the key is not
    /// interactable. Otherwise it requests the pickup and plays the sound locally right away,
    /// without waiting for the server.
    /// </summary>
    public bool TouchKey(PlayerObjectManager POM)
    {
        if (POM.GetComponent<PlayerSmiler>() || !IsInteractable) return false;

        GrabKeyServerRpc();

        CentralizedAudioSystem.Instance.PlayKeyPickupSound();

        return true;
    }

    /// <summary>
    /// RequireOwnership = false lets any client, not only the owner, send the pickup.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void GrabKeyServerRpc()
    {
        ServerGameManager.Instance.AddnewKey(new ServerGameManager.KeyPair { keyID = KeyID, KeyType = KeyType});

        NetworkObject.Despawn();
    }

    
}
