/*
 * Speed powerup: the owner caches the parent player's max speed, then raises it to smilerSpeed or
 * playerSpeed depending on role, and cleanup restores the cached value on the owner. The trail
 * effect takes a smiler gradient when needed, starts on each peer, stops on cleanup and follows
 * alive changes.
 */
using UnityEngine;
using UnityEngine.VFX;

public class SpeedPowerupExecutor : PowerupExecuter
{
    [Header("Specfic Comps")]
    [SerializeField]
    private VisualEffect speedVFX;
    [SerializeField]
    private Gradient smilerTrailGradient;

    [Header("Configurable Props")]
    [SerializeField]
    private float playerSpeed = 12f;
    [SerializeField]
    private float smilerSpeed = 13f;

    [Header("Runtime Variables")]
    [SerializeField]
    private float originalMaxSpeedCache;

    public override void CleanUp()
    {
        speedVFX.Stop();
        // Matches ExecutePowerup: only the owner changed the speed, so only the owner restores it.
        if (IsOwner) {
            GetComponentInParent<PlayerMovement>().MaxSpeed = originalMaxSpeedCache;
        }
    }

    protected override void NewAliveState(bool newAliveState)
    {
        if (newAliveState && !cleanUpSignalFired)
            speedVFX.Play();
        else
            speedVFX.Stop();
    }

    public override void ExecutePowerup()
    {
        // Captured before the overwrite; cleanup later writes exactly this value back.
        originalMaxSpeedCache = GetComponentInParent<PlayerMovement>().MaxSpeed;

        // With the defaults, a smiler moves at 13 and any other player at 12.
        if (GetComponentInParent<PlayerNetworkStateManager>().IsSmiler) {
            GetComponentInParent<PlayerMovement>().MaxSpeed = smilerSpeed;
        } else {
            GetComponentInParent<PlayerMovement>().MaxSpeed = playerSpeed;
        }
    }

    public override void PlayPostActivationEffectsRpc()
    {
        if (GetComponentInParent<PlayerNetworkStateManager>().IsSmiler) {
            // Only smilers get this gradient; other players keep the effect's own colours. The
            // property name must match one exposed by the effect graph.
            speedVFX.SetGradient("ColorOverlife", smilerTrailGradient);
        }
        speedVFX.Play();
    }

    // don't really have anything that needs to be initialized beforehand
    public override void PreExecutionEffectsRpc()
    {
    }
}
