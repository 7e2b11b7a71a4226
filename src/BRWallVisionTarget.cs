/*
 * Swaps the body renderer to a wall-vision material and back, restoring the body material read
 * from the color manager, and disables dynamic occlusion culling while the effect is on.
 */
using UnityEngine;

public class BRWallVisionTarget : WallVisionTarget
{
    [Header("Comps")]
    public SkinnedMeshRenderer body;
    public Material materialToActivate;
    public BodyColorManager colorManager;

    [Header("Runtime")]
    public Material originalBodyMaterial;

    public override void ActivateWallVisionMat(bool shouldActivate)
    {
        body.allowOcclusionWhenDynamic = !shouldActivate;

        if (shouldActivate)
        {
            // Read at each activation, so deactivation restores whatever body material was current
            // at that moment.
            originalBodyMaterial = colorManager.GetBodyMaterial();
            body.material = materialToActivate;
        }
        else
        {
            body.material = originalBodyMaterial;
        }
    }
}
