/*
 * Highlights a MeshRenderer for wall vision by swapping one material slot to materialToActivate
 * and restoring the saved material when turned off. Occlusion culling is disabled while active so
 * the body still renders behind walls.
 */
using UnityEngine;

public class SandwesheWallVisionTarget : WallVisionTarget
{

    [Header("Comps")]
    public MeshRenderer body;
    public Material materialToActivate;
    public int bodyMatIndex;

    [Header("Runtime")]
    public Material originalBodyMaterial;

    public override void ActivateWallVisionMat(bool shouldActivate)
    {
        body.allowOcclusionWhenDynamic = !shouldActivate;
        if (shouldActivate) {
            // The original is captured on each activation, so activation and deactivation must
            // alternate to restore the right material.
            originalBodyMaterial = body.sharedMaterials[bodyMatIndex];
            SetMaterialAtIndex(bodyMatIndex, materialToActivate);
        } else {
            SetMaterialAtIndex(bodyMatIndex, originalBodyMaterial);
        }
    }

    private void SetMaterialAtIndex(int index, Material newMat) {
        // sharedMaterials returns an array copy, so the slot is changed in the copy and the array
        // is assigned back.
        var mats = body.sharedMaterials;
        mats[index] = newMat;
        body.sharedMaterials = mats;
    }

}
