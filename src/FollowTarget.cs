using UnityEngine;

/// <summary>
/// Follows the spectated player; its first child, the spectator camera's follow point, turns with
/// the aim input.
/// </summary>
public class FollowTarget : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private float aimSensitivity = 10f;
    [SerializeField] private Vector2 pitchRange = new Vector2(-60f, 60f);

    private Vector2 aimValue;
    private Vector3 lookRotation;

    public void SetFollowTarget(Transform newTarget)
    {
        target = newTarget;
    }

    public void UpdateAimValue(Vector2 aim)
    {
        aimValue = aim;
    }

    private void LateUpdate()
    {
        if (target)
        {
            transform.position = target.position;
        }
        lookRotation.x = Mathf.Clamp(lookRotation.x - aimValue.y * aimSensitivity * Time.deltaTime, pitchRange.x, pitchRange.y);
        lookRotation.y += aimValue.x * aimSensitivity * Time.deltaTime;
        transform.GetChild(0).rotation = Quaternion.Euler(lookRotation);
    }
}
