/*
 * Editor gizmo that draws a red mesh at each direct child of this object, so spawn locations can
 * be seen in the Scene view.
 */
using UnityEngine;

public class PowerupSpawnLocationsDebugVisual : MonoBehaviour
{
    [SerializeField] private bool displayLocation = true;
    [SerializeField] private Mesh barrierMesh = null;

    void OnDrawGizmos()
    {
        if (!displayLocation)
            return;

        Gizmos.color = Color.red;
        foreach(Transform children in transform)
        {
            // Every mesh is drawn rotated -90° about X and scaled up 100 times; children's own
            // rotations are ignored.
            Gizmos.DrawMesh(barrierMesh, children.transform.position, Quaternion.Euler(new Vector3(-90, 0, 0)), Vector3.one * 100);
        }
    }
}
