/*
 * Base for objects whose highlight material wall vision toggles; subclasses perform the swap.
 */
using UnityEngine;

public abstract class WallVisionTarget : MonoBehaviour
{
    public abstract void ActivateWallVisionMat(bool shouldActivate);
}
