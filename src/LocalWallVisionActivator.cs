/*
 * Finds every player that has a WallVisionTarget, applies the wall-vision material to them, and
 * keeps that list so deactivation restores the same targets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocalWallVisionActivator : MonoBehaviour
{
    [SerializeField] List<WallVisionTarget> targets;
    [SerializeField] bool active;

    private void Update()
    {
        
    }

    public void ActivatePowerup()
    {
        if (targets != null)
        {
            targets.Clear();
        }

        // Players without a WallVisionTarget add null entries, which the loop below logs and
        // skips.
        targets = (from item in GameObject.FindObjectsOfType<PlayerMovement>() select item.GetComponent< WallVisionTarget>()).ToList();

        foreach (var item in targets)
        {
            if(item != null)
            {
                item.ActivateWallVisionMat(true);
            }
            else
            {
                Debug.LogWarning("Null target");
            }
        }
    }

    public void DeactivatePowerup()
    {
        // Uses the list from the last activation, so players spawned after that are not reset
        // here.
        foreach (var item in targets)
        {
            if (item != null)
            {
                item.ActivateWallVisionMat(false);
            }
        }
    }
}
