/*
 * Networked zone sized by the server that makes non-Smiler players inside it invincible and
 * records them in protectedPlayers, which EscapePointsManger reads to decide whether everyone
 * escaped. The server sets scale before spawning, so OnNetworkSpawn on each peer applies the
 * received value. Trigger enter and exit maintain the list, and solid contact with non-Smiler
 * players is disabled so they can walk in.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class SafeArea : NetworkBehaviour
{
    /// <summary>
    /// Holds 5 until the server calls SetupValues; only the server may write it.
    /// </summary>
    public NetworkVariable<int> scale = new NetworkVariable<int>(5, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    [SerializeField] private float verticalCutoff = 2;
    public List<PlayerNetworkStateManager> protectedPlayers = new List<PlayerNetworkStateManager>();

    public void SetupValues(int scale)
    {
        this.scale.Value = scale;
    }

    public override void OnNetworkSpawn()
    {
        // Only x and z follow the scale; height stays 1, and the shader UV scale matches so the
        // texture does not stretch.
        transform.localScale = new Vector3(scale.Value, 1, scale.Value);
        GetComponentInChildren<MeshRenderer>().material.SetFloat("_HorizontalScalingUV", scale.Value);
        GetComponentInChildren<MeshRenderer>().material.SetFloat("_VerticalCutoff", verticalCutoff);
    }

    private void OnCollisionEnter(Collision collision)
    {
        PlayerMovement collisionPlayer = collision.gameObject.GetComponent<PlayerMovement>();
        if (collisionPlayer && !collisionPlayer.GetComponent<PlayerSmiler>())
        { 
            // Disables collision only between this pair of colliders, so other players still
            // collide until they touch it.
            Physics.IgnoreCollision(collision.collider, GetComponent<Collider>());
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerMovement player = other.GetComponentInParent<PlayerMovement>();
        if(player && !player.GetComponent<PlayerSmiler>())
        {
            PlayerNetworkStateManager playerState =  player.GetComponent<PlayerNetworkStateManager>();
            playerState.SetIsInvincible(true);
            // A player with several colliders gets one entry per collider that enters, so each
            // exit removes only one.
            protectedPlayers.Add(playerState);
            
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerMovement player = other.GetComponentInParent<PlayerMovement>();
        if (player)
        {
            PlayerNetworkStateManager playerState = player.GetComponent<PlayerNetworkStateManager>();
            protectedPlayers.Remove(playerState);
            // Invincibility stays while another of the player's colliders is still inside.
            if (!protectedPlayers.Contains(playerState)) playerState.SetIsInvincible(false);
        }
    }

    
}
