/*
 * Shield powerup: the owner asks the parent player's state for invincibility at execution. The
 * shield effect plays after activation on each peer. Cleanup requests invincibility off and stops
 * the effect, and alive changes hide or show the effect while it lasts.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.VFX;

public class ShieldPowerupExecutor : PowerupExecuter
{
    [SerializeField]
    private VisualEffect vfx;

    public override void CleanUp()
    {
        // CleanUp runs on every peer, so each peer sends this request, not only the owner.
        GetComponentInParent<PlayerNetworkStateManager>().RequestInvinciblityRpc(false);
        vfx.Stop();
    }

    protected override void NewAliveState(bool newAliveState)
    {
        // Dying hides the shield; reviving before cleanup shows it again, but not after cleanup.
        if (newAliveState && !cleanUpSignalFired)
            vfx.Play();
        else
            vfx.Stop();
    }

    public override void ExecutePowerup()
    {
        GetComponentInParent<PlayerNetworkStateManager>().RequestInvinciblityRpc(true);
    }

    public override void PlayPostActivationEffectsRpc()
    {
        vfx.Play();
    }

    public override void PreExecutionEffectsRpc() { }

}
