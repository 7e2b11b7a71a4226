/*
 * Powerup executor that turns on the minimap for the duration of the powerup. The smiler sees all
 * players and everyone else sees keys. Cleanup clears whichever flag was set and resets the
 * minimap.
 */
using Unity.Netcode;
using UnityEngine;

public class MapPowerupExecutor : PowerupExecuter
{
    public override void CleanUp()
    {
        // Cleanup only runs on the owning instance.
        if (IsOwner == true)
        {
            if (GetComponentInParent<PlayerNetworkStateManager>().IsSmiler == true)
            {
                MapController.Instance.showAllPlayers = false;
                // For the smiler, the minimap goes back to the server's current minimap state
                // rather than simply switching off.
                MapController.Instance.ActivateSystem(ServerGameManager.Instance.smilerMinimapState.Value);
            }
            else
            {
                MapController.Instance.showKeys = false;
                MapController.Instance.ActivateSystem(false);
            }
        }
    }

    public override void ExecutePowerup()
    {
        MapController.Instance.ActivateSystem(true);
        if (GetComponentInParent<PlayerNetworkStateManager>().IsSmiler == true)
        {
            MapController.Instance.showAllPlayers = true;
        }
        else
        {
            MapController.Instance.showKeys = true;
        }
    }

    public override void PlayPostActivationEffectsRpc()
    {
    }

    public override void PreExecutionEffectsRpc()
    {
    }
}
