/*
 * Revive powerup: it plays an explosion effect before execution. When the owner executes it, the
 * server revives the first connected player who is killable and not alive. It has no cleanup or
 * post-activation effect.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.VFX;

public class ReviveTeammateExecutor : PowerupExecuter
{
    [Header("Teleport Specfic Prefabs")]
    [SerializeField]
    private VisualEffect reviveExplosion;

    public override void CleanUp()
    {
        return;
    }

    public override void ExecutePowerup()
    {
        // Only the owner reaches this, and the RPC moves the search to the server, where
        // ConnectedClients is read.
        RespawnPlayerRpc();
    }

    [Rpc(SendTo.Server)]
    public void RespawnPlayerRpc()
    {
        // Does nothing if the network session is not running.
        if(NetworkManager == null || !NetworkManager.IsListening) {
            return;
        };

        var deadOnes = NetworkManager.ConnectedClients.Values
            .Where(client => {
                var network = client.PlayerObject.GetComponent<PlayerNetworkStateManager>();
                // A candidate must be killable and currently not alive.
                return network.IsKillable() && !network.IsAlive;
            });
        
        // At most one player is revived per use, the first in dictionary enumeration order; with
        // no candidate nothing happens.
        var playerToRevive = deadOnes.FirstOrDefault(); 

        if (playerToRevive != null) {
            playerToRevive.PlayerObject.GetComponent<PlayerNetworkStateManager>().RequestRevivePlayer();
        }
    }

    public override void PreExecutionEffectsRpc()
    {
        // Called on each peer running the base schedule, so every peer shows the explosion.
        reviveExplosion.Play();
    }

    public override void PlayPostActivationEffectsRpc()
    {
    }
}
