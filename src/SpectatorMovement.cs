/*
 * A free-flying spectator camera driven by LocalPlayerInput. Each Update adds aim input to
 * accumulated pitch and yaw angles. Those angles turn the body (yaw only) and the aiming pivot
 * (both). It then integrates a local-space velocity, with separate acceleration and braking for
 * the horizontal and vertical axes, and moves the transform by that velocity in world space. Start
 * hooks sensitivity and camera shake to GenericGameSettings through listeners.
 */
using UnityEngine;
using Cinemachine;
public class SpectatorMovement : MonoBehaviour
{
    /// <summary>
    /// Used only when no GenericGameSettings instance exists; otherwise Start overwrites it and a
    /// listener keeps it in sync.
    /// </summary>
    private float sensitivity = 10f;
    [SerializeField] private float speed = 8f;
    [SerializeField] private float maxSpeed = 12f;
    [SerializeField] private float acceleration = 8f;
    [SerializeField] private float verticalAcceleration = 20f;
    [SerializeField] private float verticalDeceleration = 5f;
    [SerializeField] private float deceleration = 5f;
    [SerializeField] private float decelerationScale = 0.5f;

    [SerializeField] private float minXRotation = -60f;
    [SerializeField] private float maxXRotation = 60f;

    /// <summary>
    /// Camera. Used for the rotation (Y + X rotation axis)
    /// </summary>
    [SerializeField]
    public Transform aimingPivot;

    /// <summary>
    /// Vcam used when in FPS mode
    /// </summary>
    [SerializeField]
    private CinemachineVirtualCamera FPSVcam;

    [SerializeField]
    private LocalPlayerInput _localPlayerInput;

    /// <summary>
    /// Stores where the camera is pointed at
    /// </summary>
    Vector3 startingRotation;

    /// <summary>
    /// Returns the accumulated Euler angles (x pitch, y yaw), not a direction vector.
    /// </summary>
    public Vector3 CamOrientation
    {
        get
        {
            return startingRotation;
        }
    }
    [SerializeField] private CinemachineVirtualCamera _playerLookVCam;

    public void Start()
    {
        Camera.main.enabled = true;
        // Camera shake toggles the perlin noise component on FPSVcam, which must have one or
        // GetCinemachineComponent returns null.
        _playerLookVCam = FPSVcam;
        if (GenericGameSettings.Instance != null)
        {
            sensitivity = GenericGameSettings.Instance.Sensitivity;
            GenericGameSettings.Instance.SensitivityValueChanged.AddListener((oldV, newV) => sensitivity = newV);

            _playerLookVCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().enabled = GenericGameSettings.Instance.EnableCamShake;
            GenericGameSettings.Instance.EnableCamShakeValueChange.AddListener((bool oldV, bool newV) =>
            {
                _playerLookVCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().enabled = newV;
            });

        }
        else
        {
            Debug.LogWarning("No GenericGameSettings instance");
        }
    }

    Vector3 currentInputSpeed;

    void Update()
    {
        #region Spectator Rotation

        Vector2 aimInput = _localPlayerInput.AimInput;

        if (aimInput != Vector2.zero)
        {
            // Vertical aim is negated so that pushing up lowers the X angle and pitches the view
            // up. With sensitivity 10, aim y 1 and a 0.02 s frame, x changes by -0.2 degrees.
            startingRotation.x += -Time.deltaTime * aimInput.y * sensitivity;
            startingRotation.y += Time.deltaTime * aimInput.x * sensitivity;

            // Only pitch is clamped; yaw accumulates without bound.
            startingRotation.x = Mathf.Clamp(startingRotation.x, minXRotation, maxXRotation);
        }

        // While run-locked, the body keeps its heading and only the pivot turns, so the movement
        // axes stay fixed.
        if (_localPlayerInput.IsRunLocked == false)
        {
            transform.rotation = Quaternion.Euler(new Vector3(0, startingRotation.y, 0));
        }

        aimingPivot.rotation = Quaternion.Euler(startingRotation);

        #endregion

        #region Spectator Movement

        Vector2 movementInput = _localPlayerInput.MovementInput;

        bool isJumping = _localPlayerInput.IsPressingJump;
        bool isCrouching = _localPlayerInput.IsPressingCrouch;

        // Pressing jump and crouch together cancels to 0, which the code treats as no vertical
        // input.
        float verticalHeight = 0;
        if (isJumping) verticalHeight += 1;
        if (isCrouching) verticalHeight -= 1;


        float verticalAccel = verticalAcceleration;
        if (verticalHeight == 0)
        {
            // With no vertical input, verticalDeceleration pushes vertical speed toward zero.
            verticalAccel = currentInputSpeed.y > 0 ? -verticalDeceleration : verticalDeceleration;

            currentInputSpeed.y += verticalAccel * Time.deltaTime;
        }
        else
        {
            currentInputSpeed.y += verticalHeight * verticalAccel * Time.deltaTime;
        }



        Vector3 moveInput = new Vector3(movementInput.x, 0, movementInput.y);

        Vector3 moveAddendum = Vector3.zero;
        // This local maxSpeed shadows the field. Running caps speed at the field maxSpeed;
        // otherwise speed is the cap.
        float maxSpeed = _localPlayerInput.IsPressingRun ? this.maxSpeed : this.speed;

        if (movementInput != Vector2.zero)
        {
            // An axis below 0.25 counts as released and gets braking against its current velocity
            // instead of acceleration.
            bool isMovingX = Mathf.Abs(moveInput.x) > 0.25f;
            bool isMovingZ = Mathf.Abs(moveInput.z) > 0.25f;


            // Each sign opposes the current velocity, and it is +1 when the velocity is exactly
            // zero.
            int xDir = currentInputSpeed.x > 0 ? -1 : 1;
            int zDir = currentInputSpeed.z > 0 ? -1 : 1;

            moveInput = new Vector3(isMovingX ? moveInput.x * acceleration : deceleration * xDir,
                                         0,
                                         isMovingZ ? moveInput.z * acceleration : deceleration * zDir);


            moveAddendum = moveInput * Time.deltaTime;


            var oldSpeed = currentInputSpeed;
            Vector3 futureSpeed = oldSpeed + moveAddendum;
            // Doing this to softly slow down the character, removing jumps if they are takent he opposite direction they are moving.
            if (isMovingX == false)
            {
                // The braking step is kept only if it shrinks the speed. With oldSpeed.x 0.05,
                // deceleration 5 and a 0.02 s frame, the step of -0.1 would give -0.05; that is
                // not smaller in size, so the step is dropped and the sign does not flip.
                moveAddendum.x = Mathf.Abs(oldSpeed.x) > Mathf.Abs(futureSpeed.x) ? moveAddendum.x : 0;

            }
            if (isMovingZ == false)
            {
                moveAddendum.z = Mathf.Abs(oldSpeed.z) > Mathf.Abs(futureSpeed.z) ? moveAddendum.z : 0;
            }
        }
        else
        {
            var newSpeed = currentInputSpeed;
            newSpeed = Helpers.SetVectorY(newSpeed, 0);
            // With no horizontal input, the code brakes along the horizontal velocity. Y is zeroed
            // first so vertical speed is unaffected, and zero velocity normalizes to zero.
            moveAddendum = newSpeed.normalized * -deceleration * Time.deltaTime;
        }


        currentInputSpeed = currentInputSpeed + moveAddendum;
        // The clamp is per axis, so diagonal horizontal speed can reach about 1.41 times the cap.
        currentInputSpeed.x = Mathf.Clamp(currentInputSpeed.x, -maxSpeed, maxSpeed);
        currentInputSpeed.z = Mathf.Clamp(currentInputSpeed.z, -maxSpeed, maxSpeed);
        currentInputSpeed.y = Mathf.Clamp(currentInputSpeed.y, -maxSpeed, maxSpeed);



        // The velocity is stored in local space. TransformDirection turns it into world space
        // using the body's rotation before the world-space Translate.
        var resultChange = transform.TransformDirection(currentInputSpeed) * Time.deltaTime;
        transform.Translate(resultChange, Space.World);


        #endregion
    }
}
