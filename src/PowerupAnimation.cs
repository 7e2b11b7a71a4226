/*
 * Bobs the object along one axis with a sine wave and spins it about one axis. Both are computed
 * from absolute time against the pose saved in Awake, so any other movement of the transform is
 * overwritten every frame.
 */
using UnityEngine;

public class PowerupAnimation : MonoBehaviour
{
    [Header("Translation Props")]
    [SerializeField] float sineWaveHeight = 0.5f;
    [SerializeField] float sineWaveFreq = 1f;
    [SerializeField] int transAxis = 1;

    [Header("Rotation Props")]
    [SerializeField] float rotationSpeedPerSecond = 90f;
    [SerializeField] int rotAxis = 1;

    Vector3 initalPos;
    Quaternion initalRot;
    private void Awake()
    {
        initalPos = transform.position;
        initalRot = transform.rotation;
    }

    // Update is called once per frame
    public void Update()
    {
        transform.position = initalPos + GetNewOffset();

        transform.rotation = GetNewRotation();
    }

    public Vector3 GetNewOffset()
    {
        Vector3 offset = new Vector3();
        // For example, with frequency 1 and height 0.5, at Time.time 0.25 theta is π/2 and the
        // offset is 0.5 on the chosen axis.
        float theta = Time.time * Mathf.PI * 2 * sineWaveFreq;

        // Axis values outside 0 to 2 leave the offset at zero, so there is no bobbing.
        switch(transAxis)
        {
            case 0:
                offset.x = Mathf.Sin(theta) * sineWaveHeight;
                break;
            case 1:
                offset.y = Mathf.Sin(theta) * sineWaveHeight;
                break;
            case 2:
                offset.z = Mathf.Sin(theta) * sineWaveHeight;
                break;
        }
        return offset;
    }
    public Quaternion GetNewRotation()
    {
        Vector3 changedAng = new Vector3();
        // The angle keeps growing and Euler wraps it. For example, at 5s and 90 degrees per
        // second, 450 degrees acts as 90.
        var ang = Time.time * rotationSpeedPerSecond;
        switch (rotAxis)
        {
            case 0:
                changedAng.x = ang;
                break;
            case 1:
                changedAng.y = ang;
                break;
            case 2:
                changedAng.z = ang;
                break;
        }

        // Adds the spin to the initial Euler angles rather than composing rotations.
        return Quaternion.Euler(initalRot.eulerAngles + changedAng);
    }
}
