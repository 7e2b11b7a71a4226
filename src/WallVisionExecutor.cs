/*
 * Wall vision: the owner activates the sibling LocalWallVisionActivator at execution, and every
 * peer deactivates it at cleanup.
 */
using UnityEngine;

public class WallVisionExecutor : PowerupExecuter
{
    public override void CleanUp()
    {
        GetComponent<LocalWallVisionActivator>().DeactivatePowerup();
    }

    public override void ExecutePowerup()
    {
        GetComponent<LocalWallVisionActivator>().ActivatePowerup();
    }

    public override void PlayPostActivationEffectsRpc()
    {
    }

    public override void PreExecutionEffectsRpc()
    {
    }
}
