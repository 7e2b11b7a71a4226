/*
 * Wall-vision highlight for a SkinnedMeshRenderer: it replaces one material slot while active and
 * puts the saved material back when switched off. Occlusion culling is disabled during activation
 * so the body stays visible behind walls.
 */
using UnityEngine;

public class SmilerWallVisionTarget : WallVisionTarget
{

    [Header("Comps")]
    public SkinnedMeshRenderer body;
    public Material materialToActivate;
    public int bodyMatIndex;

    [Header("Runtime")]
    public Material originalBodyMaterial;

    public override void ActivateWallVisionMat(bool shouldActivate)
    {
        body.allowOcclusionWhenDynamic = !shouldActivate;
        if (shouldActivate) {
            // Stored anew each activation; a second activation without deactivation would store
            // the highlight material itself.
            originalBodyMaterial = body.sharedMaterials[bodyMatIndex];
            SetMaterialAtIndex(bodyMatIndex, materialToActivate);
        } else {
            SetMaterialAtIndex(bodyMatIndex, originalBodyMaterial);
        }
    }

    private void SetMaterialAtIndex(int index, Material newMat) {
        // Edits a copy of sharedMaterials and assigns it back, since changing the returned array
        // alone has no effect.
        var mats = body.sharedMaterials;
        mats[index] = newMat;
        body.sharedMaterials = mats;
    }

}
