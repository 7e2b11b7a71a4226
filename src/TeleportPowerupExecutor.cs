/*
 * Teleport powerup: it moves the owner's player to a position held in a network variable, which
 * SetTargetTeleport sets before spawn. The explosion effect plays before execution, and nothing
 * needs cleanup.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.VFX;

public class TeleportPowerupExecutor : PowerupExecuter
{
    // Called before spawn
    [SerializeField]
    private NetworkVariable<Vector3> targetTeleportPositon = new();

    public void SetTargetTeleport(Vector3 target)
    {
        targetTeleportPositon.Value = target;
    }

    [Header("Teleport Specfic Prefabs")]
    [SerializeField]
    private VisualEffect teleportExplosion;

    public override void CleanUp()
    {
    }

    public override void ExecutePowerup()
    {
        var target = targetTeleportPositon.Value;
        // A zero vector, the default when no target was set, is treated as unset and replaced by
        // (0, 1.1, 0).
        if (target == Vector3.zero) {
            target = new Vector3(0, 1.1f, 0);
        }

        // Runs only on the owner, which moves its own parent player.
        GetComponentInParent<PlayerMovement>().Teleport(target);
    }

    public override void PreExecutionEffectsRpc()
    {
        teleportExplosion.Play();
    }

    public override void PlayPostActivationEffectsRpc()
    {
    }
}
