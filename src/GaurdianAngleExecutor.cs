/*
 * Powerup executor that plays a heart effect when spawned and, after a short delay, teleports the
 * parent player to a position stored in a network variable. The explosion effect plays before
 * execution, and no cleanup or post-activation effects are needed.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.VFX;

public class GaurdianAngleExecutor : PowerupExecuter
{
    [Header("Gaurdien Angel Specfic")]
    [SerializeField] float teleportAfter = 0.4f;
    [SerializeField] VisualEffect heartEffectVfx, teleportExplosion;

    [SerializeField] NetworkVariable<Vector3> targetTeleportPositon = new NetworkVariable<Vector3>();

    public void SetTargetTeleport(Vector3 target)
    {
        targetTeleportPositon.Value = target;
    }
    protected override void SpawnEvent()
    {
        heartEffectVfx.Play();
    }

    public override void InitPowerupInternal(float startTime)
    {
        base.InitPowerupInternal(startTime);
        // Replaces the base wait time, so execution happens teleportAfter seconds after start (0.4
        // by default).
        timeToWaitBeforeExecution.Value = teleportAfter;
    }

    public override void CleanUp()
    {
    }

    public override void ExecutePowerup()
    {
        var pos = targetTeleportPositon.Value;
        // An unset target stays at Vector3.zero, so a fallback point 1.1 units above the origin is
        // used instead.
        if(pos == Vector3.zero)
        {
            pos = new Vector3(0, 1.1f, 0);
        }
        GetComponentInParent<PlayerMovement>().Teleport(pos);
    }

    public override void PlayPostActivationEffectsRpc()
    {
    }

    public override void PreExecutionEffectsRpc()
    {
        teleportExplosion.Play();
    }
}
