/*
 * Replaces one material slot of a multi-material body renderer with the wall-vision material and
 * later puts the saved material back. Dynamic occlusion culling is off while the effect is active.
 */
using UnityEngine;

public class ORBRWallVision : WallVisionTarget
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

        if(shouldActivate)
        {
            originalBodyMaterial = body.sharedMaterials[bodyMatIndex];
            SetMaterialAtIndex(bodyMatIndex, materialToActivate);
        }
        else
        {
            SetMaterialAtIndex(bodyMatIndex, originalBodyMaterial);
        }
    }

    void SetMaterialAtIndex(int index, Material newMat)
    {
        // Unity returns a copy of the material array here, so the slot is edited in the copy and
        // the whole array is assigned back.
        Material[] mats = body.sharedMaterials;
        mats[index] = newMat;
        body.sharedMaterials = mats;
    }
}
