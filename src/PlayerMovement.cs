/*
 * Drives a Rigidbody character from LocalPlayerInput. Each frame it picks a movement state and
 * eases horizontal speed toward that state's target in a coroutine. Jump and gravity are
 * integrated by hand, and the result is written straight into the Rigidbody's velocity. Crouch and
 * slide resize the capsule collider and move the aiming pivot through coroutines, and a head-box
 * check blocks standing up under an obstacle. Update's call order matters: the ground test and
 * jump run before the state and speed step, gravity runs before movement, and lastFrameMoveState
 * is stored only after the state comparison. FixedUpdate measures the actual speed and applies
 * queued teleports.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using UnityEngine.Events;
using DG.Tweening;
public class PlayerMovement : MonoBehaviour
{
    [Header("Player Movement Props")]
    [SerializeField] private float crouchSpeed = 3;
    [SerializeField] private float walkSpeed = 4, runSpeed = 8;
    /// <summary>
    /// SpeedChangeTask divides the speed gap by this (or by deceleration when slowing), so walk 4
    /// to run 8 at 8 takes 0.5 s, and run 8 to idle at 16 also takes 0.5 s.
    /// </summary>
    [SerializeField] private float acceleration = 8;
    [SerializeField] private float deceleration = 16;
    /// <summary>
    /// MovePlayer scales sideways input, and only backward forward-axis input, by this; forward
    /// input keeps full speed.
    /// </summary>
    [SerializeField] private float sideSpeedPercentage = 0.5f;
    [Header("Aiming Props")]
    [SerializeField] private float sensitivity = 1;
    [SerializeField] private float maxXRotation = 70, minXRotation = -70;

    [Header("Components")]
    private Rigidbody _rb;
    private LocalPlayerInput _localPlayerInput;
    [SerializeField] public Transform aimingPivot;
    [SerializeField] private CinemachineVirtualCamera _playerLookVCam;
    [SerializeField] private CapsuleCollider _capsuleCollider;
    [SerializeField] private Animator _animator;
    /// <summary>
    /// currentSpeed is the eased target speed from SpeedChangeTask; currentActualSpeed is measured
    /// from position change in FixedUpdate, so they differ when blocked or when a teleport is
    /// applied.
    /// </summary>
    [SerializeField] private float currentSpeed;
    [SerializeField] private float currentActualSpeed;
    [SerializeField] private Vector2 registeredDirection;
    [SerializeField] private Vector3 lastFramePosition;
    /// <summary>
    /// Holds the live accumulated look angles (x pitch, y yaw), seeded from the local Euler angles
    /// in Awake and changed by ProcessAim every frame.
    /// </summary>
    [SerializeField] private Vector3 startingRotation;
    [SerializeField] private float totalDeltaXRotation;
    public Vector3 CamOrientation => startingRotation;
    /// <summary>
    /// Equals 1 at full run speed; UpdateCinemachineCamera uses the same ratio for camera noise.
    /// </summary>
    public float GetCurrentNormalizedSpeed() => currentSpeed / runSpeed;

    public float GetCurrentActualSpeed() => currentActualSpeed;
    /// <summary>
    /// Displacement since the last FixedUpdate, not a per-second velocity.
    /// </summary>
    public Vector3 GetCurrentVelocityDiff() => transform.position - lastFramePosition;
    public PlayerMovementState GetMovementLastState() => lastFrameMoveState;
    public PlayerMovementState GetMovementCurrentState() => currentMoveState;


    #region Cam Correction
    [Header("CamCorrection")]
    [SerializeField] private bool UseCamCorrection;
    /// <summary>
    /// When UseCamCorrection is on, MovePlayer uses these axes, captured from the main camera at
    /// slide start, instead of the body's forward and right.
    /// </summary>
    [SerializeField] private Vector3 CameraSlideSnapShotRight;
    [SerializeField] private Vector3 CameraSlideSnapShotForward;
    #endregion

    #region JumpProps

    [Header("Jump Props")]
    [SerializeField] private bool disableJump;
    [SerializeField] private float maxJumpDuration = 1;
    [SerializeField] private float maxJumpHeight = 1;
    /// <summary>
    /// Both initialJumpSpeed and gravity are overwritten by SetupJumpVaraibles in Awake, so values
    /// set in the inspector for them have no effect.
    /// </summary>
    [SerializeField] private float initialJumpSpeed;
    [SerializeField] private float groundedGravity = -0.5f;
    [SerializeField] private float gravity;
    [SerializeField] private bool isGrounded = true;
    [SerializeField] private float currentVerticalVelocity;
    /// <summary>
    /// Teleport targets wait here and are applied one per FixedUpdate, after the speed measurement
    /// for that step.
    /// </summary>
    private Queue<Vector3> teleportQ = new Queue<Vector3>();
    [Space(5)]
    [SerializeField] private Transform footSocket;
    [SerializeField] private LayerMask groundTestLayerMask;
    /// <summary>
    /// The ground check is a sphere of radius half this value around footSocket, not a ray.
    /// </summary>
    [SerializeField] private float groundRaycastDistance = 0.25f;
    [SerializeField] private bool ignoreGroundTest;
    /// <summary>
    /// For this many seconds after a jump, ground tests are skipped, so the foot sphere still
    /// touching the floor cannot reground the player and cancel the launch.
    /// </summary>
    [SerializeField] private float ignoreGroundTestDuration = 0.3f;

    #endregion
    #region CrouchProps
    [Space(5)]
    [Header("Crouch Props")]
    [SerializeField] private bool disableCrouch;
    [SerializeField] private bool isCrouching;
    [SerializeField] private BoxCollider _headTestBoxCollider;
    [SerializeField] private LayerMask headTestLayerMask;
    [SerializeField] private float crouchSlideSpeedThreshold = 5;
    /// <summary>
    /// x is standing, y sliding and z crouching; capsulePositions and camHeights use the same order
    /// in CrouchTask.
    /// </summary>
    [SerializeField] private Vector3 capsuleHeights = new Vector3(1.85f, 1, 1.25f);
    [SerializeField] private Vector3 capsulePositions = new Vector3(0.92f, 0.5f, 0.6f);
    [SerializeField] private Vector3 camHeights = new Vector3(1.43f, 0.43f, 0.8f);
    /// <summary>
    /// Units of capsule height per second; the transition time is the height difference divided by
    /// this.
    /// </summary>
    [SerializeField] private float heightChangeSpeed = 5;
    [Space(5)]
    [SerializeField] private bool isSlideing;
    [SerializeField] private Vector3 slideDirection = Vector3.zero;
    [SerializeField] private float slideDuration = 1;
    /// <summary>
    /// Kept so that a new crouch toggle can stop the running transition before it starts another.
    /// </summary>
    private IEnumerator crouchRunningTask;

    #endregion
    #region EmoteProps
    [Space(5)]
    [Header("Emote props")]
    [SerializeField] private int currentEmote;
    [SerializeField] private bool disableEmote;
    private bool IsEmoting;
    #endregion

    #region State Controller Variables
    [Space(5)]
    [Header("State controller variables")]
    [SerializeField] PlayerMovementState lastFrameMoveState, currentMoveState;
    private IEnumerator speedChangeTask;

    #endregion
    #region HashedVariables
    /// <summary>
    /// Animator parameter hashes, computed once in Awake so the setters avoid string lookups.
    /// </summary>
    static int
   h_IsCrouching, h_IsSliding, h_NormalizedXSpeed, h_NormalizedZSpeed, h_IsInAir, h_Emote, h_EmoteCount;

    #endregion

    #region Cinemachine Vcam Values
    [Space(5)]

    [Header("Cinemachine props")]
    [SerializeField] private Vector2 amplitdeRange = new Vector2(1f, 1.5f);
    [SerializeField] private Vector2 frequencyRange = new Vector2(1, 3);
    #endregion
    #region Events
    public UnityEvent OnJump;
    public UnityEvent OnLand;
    public UnityEvent OnSlideStart;
    public UnityEvent OnSlideFinished;
    #endregion
    #region Getters
    public Vector2 PlayerInput => registeredDirection;
    public bool IsSliding => isSlideing;
    public bool IsGrounded => isGrounded;
    #endregion
    #region Enums
    public enum PlayerMovementState
    {
        Idle,
        Crouch,
        Walk,
        Run
    }
    #endregion
    /// <summary>
    /// Setting this changes runSpeed and restarts the speed ramp, so the current speed eases toward
    /// the new target for the current state.
    /// </summary>
    public float MaxSpeed
    {
        get { return runSpeed; }
        set
        {
            runSpeed = value;

            if (speedChangeTask != null) StopCoroutine(speedChangeTask);
            speedChangeTask = SpeedChangeTask();
            StartCoroutine(speedChangeTask);
        }
    }
    public bool CanJump => isGrounded && !ignoreGroundTest;
    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _localPlayerInput = GetComponent<LocalPlayerInput>();
        startingRotation = transform.localEulerAngles;
        // Must run before the first ProcessJump, because a zero gravity or launch speed would make
        // jumps do nothing.
        SetupJumpVaraibles();
        #region Animator properties int hashes

        h_IsCrouching = Animator.StringToHash("IsCrouching");
        h_IsSliding = Animator.StringToHash("IsSliding");
        h_NormalizedXSpeed = Animator.StringToHash("NormalizedXSpeed");
        h_NormalizedZSpeed = Animator.StringToHash("NormalizedZSpeed");
        h_IsInAir = Animator.StringToHash("IsInAir");
        h_Emote = Animator.StringToHash("Emote");
        h_EmoteCount = Animator.StringToHash("EmoteNo");

        #endregion
        lastFramePosition = transform.position; //for actual speed calc
    }

    void Start()
    {
        Camera.main.enabled = true;

        if (GenericGameSettings.Instance != null)
        {
            sensitivity = GenericGameSettings.Instance.Sensitivity;
            // These listeners keep sensitivity and camera shake in step with the settings
            // instance; without that instance the serialized values stay.
            GenericGameSettings.Instance.SensitivityValueChanged.AddListener((oldV, newV) => { sensitivity = newV; });
            _playerLookVCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().enabled = GenericGameSettings.Instance.EnableCamShake;
            GenericGameSettings.Instance.EnableCamShakeValueChange.AddListener((oldV, newV) =>
            {
                _playerLookVCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().enabled = newV;
            });
        }
        else
        {
            Debug.LogWarning("No GenericGameSettings instance");
        }


    }
    void SetupJumpVaraibles()
    {
        // Constant gravity and launch speed are chosen so the apex is maxJumpHeight at half of
        // maxJumpDuration: with 1 and 1, half is 0.5, gravity is -8 and launch is 4, so speed
        // reaches zero at 0.5 s with height 4·0.5 − 4·0.25 = 1.
        float perHalf = maxJumpDuration / 2;
        gravity = -2 * maxJumpHeight / Mathf.Pow(perHalf, 2);
        initialJumpSpeed = 2 * maxJumpHeight / perHalf;
    }

    // Update is called once per frame
    void Update()
    {
        // Ground state is refreshed before ProcessJump reads it, so a jump is only allowed from
        // this frame's contact.
        GroundTest();
        ProcessJump();
        SetCurrentMoveState(); //player movment state
        CaculateCurrentMoveSpeedAndDirection();                 //speed & direction
        UpdateCinemachineCamera();
        ProcessCrouch();
        ProcessGravity();

        SetAnimatorValues();
        // This must come after CaculateCurrentMoveSpeedAndDirection has compared states, or a
        // state change would never restart the speed ramp.
        lastFrameMoveState = currentMoveState;
        // Runs after ProcessGravity so that this frame's vertical velocity, including a fresh
        // jump, is applied.
        MovePlayer();
        ProcessAim();
    }

    void FixedUpdate()
    {
        // Divides the position change between consecutive FixedUpdate calls by the fixed step;
        // this feeds the slide threshold and the animator blend.
        currentActualSpeed = Helpers.SetVectorY(transform.position - lastFramePosition, 0).magnitude / Time.fixedDeltaTime;
        lastFramePosition = transform.position;
        if (teleportQ.Count > 0)
        {
            // Only one queued position is applied per physics step; any others wait for later
            // steps.
            transform.position = teleportQ.Dequeue();
        }
    }
    public void Teleport(Vector3 pos)
    {
        teleportQ.Enqueue(pos);
    }
    bool CanCrouchReleaseTest()
    {
        // True when the head box overlaps nothing on headTestLayerMask, meaning there is room to
        // stand; the box is axis-aligned and uses the collider's size as it is.
        return !Physics.CheckBox(_headTestBoxCollider.transform.position, _headTestBoxCollider.size / 2, Quaternion.identity, headTestLayerMask);
    }
    private void SetAnimatorValues()
    {
        Vector3 globalV = _rb.velocity;
        // Rotates the world velocity by minus the yaw into the body's frame, then keeps only its
        // direction and gives it the measured speed, so blends follow real movement rather than
        // commanded velocity.
        Matrix4x4 m = Matrix4x4.Rotate(Quaternion.Euler(new Vector3(0, -startingRotation.y, 0)));

        Vector3 localV = m.MultiplyVector(globalV);
        localV = localV.normalized * currentActualSpeed;

        _animator.SetFloat(h_NormalizedZSpeed, localV.z / runSpeed);
        _animator.SetFloat(h_NormalizedXSpeed, localV.x / runSpeed);
        // Counts as in air during the post-jump window too, since isGrounded still holds its
        // pre-jump value then.
        _animator.SetBool(h_IsInAir, !isGrounded || ignoreGroundTest);
    }

    public void ProcessEmote()
    {
        // One emote at a time; while IsEmoting is set, ProcessJump and ProcessCrouch also do
        // nothing.
        if (disableEmote || IsEmoting || isSlideing) return;
        StartCoroutine(PlayEmoteAnimation());
    }

    IEnumerator PlayEmoteAnimation()
    {
        IsEmoting = true;
        // Alternates 0 and 1 on successive emotes.
        int emoteNo = currentEmote++ % 2;   //LAZY
        _animator.SetFloat(h_EmoteCount, emoteNo);
        _animator.SetTrigger(h_Emote);
        // The trigger is taken on the animator's next update; until the transition into the emote
        // ends, the current state is still the one it leaves.
        yield return null;
        yield return new WaitWhile(() => _animator.IsInTransition(0));
        // Waits until the emote state has played through once; normalizedTime passes 1 at the end
        // of the first loop.
        yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1.0f);
        IsEmoting = false;
    }
    #region Crouch/Slide
    private void ProcessCrouch()
    {
        if (disableCrouch) return;
        bool pCrouch = _localPlayerInput.IsPressingCrouch;
        // The XOR is true only when crouch input and crouch state disagree, that is, pressed while
        // standing or released while crouched.
        if (!isSlideing && !IsEmoting && pCrouch ^ isCrouching)
        {
            // Standing up is refused while something is overhead; the check repeats every frame,
            // so the player rises once the space is clear.
            if (isCrouching && !CanCrouchReleaseTest()) return;

            // Pressing crouch at a measured speed of at least the threshold slides instead; with
            // threshold 5, running at 8 slides and walking at 4 crouches.
            if (pCrouch && crouchSlideSpeedThreshold <= currentActualSpeed)    //SLIDE
            {
                isSlideing = true;
                _animator.SetBool(h_IsSliding, true);
                // The slide keeps the input direction from its start, and later input does not
                // steer it.
                slideDirection = registeredDirection;
                StartCoroutine(SlideCoroutine());
                if (UseCamCorrection)
                {
                    var cam = Camera.main.transform;
                    // Crossing up with the camera right and negating gives the camera forward
                    // flattened to the horizontal; for example, right (1,0,0) gives (0,0,1).
                    CameraSlideSnapShotForward = -Vector3.Cross(Vector3.up, cam.right);
                    CameraSlideSnapShotRight = cam.right;
                }
                return;
            }

            // Stopping the old transition keeps two coroutines from lerping the capsule at once;
            // the new one starts from whatever height was reached.
            if (crouchRunningTask != null) StopCoroutine(crouchRunningTask);

            _animator.SetBool(h_IsCrouching, pCrouch);
            isCrouching = pCrouch;
            crouchRunningTask = CrouchTask(pCrouch, false);
            StartCoroutine(crouchRunningTask);
        }
    }

    IEnumerator SlideCoroutine()
    {
        OnSlideStart.Invoke();
        // The lowering runs alongside the wait rather than before it, and is not tracked in
        // crouchRunningTask.
        StartCoroutine(CrouchTask(true, true));
        yield return new WaitForSeconds(slideDuration);

        // After the slide, the player stands if the head is clear, or else drops to crouch height
        // and is marked crouching; isSlideing is cleared only after that transition ends, so jump
        // and crouch input stay blocked until then.
        if (CanCrouchReleaseTest())
        {
            yield return CrouchTask(false, true);
        }
        else
        {
            yield return CrouchTask(true, false);   //STAY CROUCHING
            _animator.SetBool(h_IsCrouching, true);
            isCrouching = true;
        }
        OnSlideFinished.Invoke();

        _animator.SetBool(h_IsSliding, false);
        isSlideing = false;
    }

    IEnumerator CrouchTask(bool isGoingDown, bool IsSliding)   //true for crouch
    {

        float initialHeight = _capsuleCollider.height;
        Vector3 initalCenter = _capsuleCollider.center;
        float initalCamYpos = aimingPivot.localPosition.y;

        float targetHeight = isGoingDown ? capsuleHeights.y : capsuleHeights.x;
        Vector3 targetCenter = initalCenter;
        targetCenter.y = isGoingDown ? capsulePositions.y : capsulePositions.x;
        float targetCamYpos = isGoingDown ? camHeights.y : camHeights.x;

        if (!IsSliding && isGoingDown)
        {
            targetHeight = capsuleHeights.z;
            targetCenter.y = capsulePositions.z;
            targetCamYpos = camHeights.z;
        }


        // Duration comes from the capsule height alone: 1.85 down to 1.25 at speed 5 takes 0.12 s.
        // If the heights are equal, the loop is skipped and the values snap to their targets.
        float totalTime = Mathf.Abs(initialHeight - targetHeight) / heightChangeSpeed;
        float elapsedTime = 0;

        while (elapsedTime < totalTime)
        {
            float t = elapsedTime / totalTime;
            _capsuleCollider.height = Mathf.Lerp(initialHeight, targetHeight, t);
            _capsuleCollider.center = Vector3.Lerp(initalCenter, targetCenter, t);

            float newCamY = Mathf.Lerp(initalCamYpos, targetCamYpos, t);
            aimingPivot.localPosition = Helpers.SetVectorY(aimingPivot.localPosition, newCamY);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Snapping to the targets covers the last partial step, because t never reaches 1 inside
        // the loop.
        _capsuleCollider.height = targetHeight;
        _capsuleCollider.center = targetCenter;
        aimingPivot.localPosition = Helpers.SetVectorY(aimingPivot.localPosition, targetCamYpos);
    }
    #endregion
    #region Gravity/Jump
    private void ProcessJump()
    {
        if (disableJump || IsEmoting) return;

        bool pressed = _localPlayerInput.IsPressingJump;
        // Setting ignoreGroundTest blocks repeat jumps, because this condition and CanJump both
        // require it to be false until the reset.
        if (isGrounded && pressed && !ignoreGroundTest && !isSlideing)
        {
            currentVerticalVelocity = initialJumpSpeed;
            ignoreGroundTest = true;
            // resetIgnoreGroundTest re-enables ground tests after the window; until then
            // ProcessGravity takes the airborne branch.
            Invoke(nameof(resetIgnoreGroundTest), ignoreGroundTestDuration);
            OnJump.Invoke();
        }
    }
    private void ProcessGravity()
    {
        if (isGrounded && !ignoreGroundTest)
        {
            // While grounded, vertical velocity is reset each frame to one frame of gravity, a
            // small downward push (about -0.13 with gravity -8 at 60 fps), instead of growing.
            currentVerticalVelocity = gravity * Time.deltaTime;
        }
        else
        {
            // Airborne velocity accumulates: a launch of 4 under gravity -8 reaches zero after 0.5
            // s.
            currentVerticalVelocity += gravity * Time.deltaTime;
        }
    }
    private void GroundTest()
    {
        if (ignoreGroundTest) return;
        bool currentGround = Physics.CheckSphere(footSocket.position, groundRaycastDistance / 2, groundTestLayerMask);
        if (currentGround && isGrounded == false)
        {
            // OnLand fires only on the change from not grounded to grounded.
            OnLand.Invoke();
        }
        isGrounded = currentGround;
    }
    #endregion
    #region CameraAndAiming
    private void UpdateCinemachineCamera()
    {
        var perlin = _playerLookVCam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        float normalizedSpeed = currentSpeed / runSpeed;
        if (!perlin) return;
        // Mathf.Lerp clamps t, so speeds above runSpeed still give the y end of each range.
        perlin.m_AmplitudeGain = Mathf.Lerp(amplitdeRange.x, amplitdeRange.y, normalizedSpeed);
        perlin.m_FrequencyGain = Mathf.Lerp(frequencyRange.x, frequencyRange.y, normalizedSpeed);
    }
    private void ProcessAim()
    {
        Vector2 rawAimInput = _localPlayerInput.AimInput;
        if (rawAimInput != Vector2.zero)
        {
            // Raw aim input is scaled by frame time and sensitivity; vertical input is negated
            // into pitch.
            startingRotation.x += -Time.deltaTime * rawAimInput.y * sensitivity;
            startingRotation.y += Time.deltaTime * rawAimInput.x * sensitivity;

            // Only pitch is clamped; yaw keeps accumulating without bound.
            startingRotation.x = Mathf.Clamp(startingRotation.x, minXRotation, maxXRotation);
        }

        // During a slide the angles still accumulate but are not applied, so the view jumps to
        // them when the slide ends.
        if (!isSlideing)
        {
            // The body turns only on yaw, while the pivot receives both pitch and yaw in world
            // space.
            transform.rotation = Quaternion.Euler(new Vector3(0, startingRotation.y, 0));
            aimingPivot.rotation = Quaternion.Euler(startingRotation);
        }
    }
    #endregion
    #region MoveSpeedAndDirection

    //Will always process
    private void SetCurrentMoveState()
    {
        if (_localPlayerInput.MovementInput == Vector2.zero)
        {
            currentMoveState = PlayerMovementState.Idle;
            return;
        }

        //Player Has Movement Input

        currentMoveState = PlayerMovementState.Walk;        //Either Wakl/Crouch
        // Crouch is checked last, so crouch input or an active crouch overrides run.
        if (_localPlayerInput.IsPressingRun && isCrouching == false)
            currentMoveState = PlayerMovementState.Run;     //first priorty

        if (_localPlayerInput.IsPressingCrouch || isCrouching)
            currentMoveState = PlayerMovementState.Crouch;  //second priority
    }

    //called every frame
    private void CaculateCurrentMoveSpeedAndDirection()
    {
        //Move Speed
        if (_localPlayerInput.MovementInput != Vector2.zero)
            registeredDirection = _localPlayerInput.MovementInput;

        // The speed ramp restarts only on a state change, not on every frame.
        if (currentMoveState == lastFrameMoveState) return;


        //Will only process when palyer statechnages
        if (speedChangeTask != null) StopCoroutine(speedChangeTask);
        speedChangeTask = SpeedChangeTask();
        StartCoroutine(speedChangeTask);
    }

    IEnumerator SpeedChangeTask()
    {
        float targetSpeed = GetSpeedFromMoveState();
        float startingSpeed = currentSpeed;
        // The rate's sign matches the gap's sign, so the duration is never negative; an equal
        // target gives zero time and an immediate snap.
        float speedDir = targetSpeed > startingSpeed ? acceleration : -deceleration;

        float timeUntilCompletion = (targetSpeed - startingSpeed) / speedDir;
        float elapsedTime = 0;

        while (elapsedTime < timeUntilCompletion)
        {
            // While airborne or sliding, elapsed time does not advance, so the speed holds its
            // value until the player is back on the ground.
            if (isGrounded && !isSlideing)
            {
                // For example, walk 4 to run 8 at acceleration 8 takes 0.5 s, and at 0.25 s the
                // speed is 6.
                currentSpeed = Mathf.Lerp(startingSpeed, targetSpeed, elapsedTime / timeUntilCompletion);
                elapsedTime += Time.deltaTime;
            }
            yield return null;
        }
        currentSpeed = targetSpeed;
        speedChangeTask = null;
    }
    private float GetSpeedFromMoveState()
    {
        switch (currentMoveState)
        {
            case (PlayerMovementState.Idle):
                return 0;
            case (PlayerMovementState.Crouch):
                return crouchSpeed;
            case (PlayerMovementState.Walk):
                return walkSpeed;
            case (PlayerMovementState.Run):
                return runSpeed;
            default:
                return 0;
        }
    }
    void MovePlayer()
    {
        Vector2 direction = registeredDirection;
        Vector3 movement = Vector3.zero;
        if (currentSpeed > 0)
        {
            if (isSlideing)
                direction = slideDirection;

            Vector3 forwardDir = transform.forward;
            Vector3 rightDir = transform.right;
            if (UseCamCorrection && isSlideing)
            {
                forwardDir = CameraSlideSnapShotForward;
                rightDir = CameraSlideSnapShotRight;
            }


            // With side factor 0.5 at speed 8, input (1,1) gives 8 forward and 4 right; input
            // (0,-1) gives 4 backward. Input is not normalized, so diagonals are faster than
            // straight lines.
            direction.x *= sideSpeedPercentage;
            if (direction.y < 0) direction.y *= sideSpeedPercentage;

            Vector3 global_movement = forwardDir * direction.y + rightDir * direction.x;

            global_movement *= currentSpeed;
            movement += global_movement;
        }
        movement += currentVerticalVelocity * Vector3.up;
        // Velocity is replaced every frame, discarding whatever the physics step produced, so
        // vertical motion comes only from currentVerticalVelocity.
        _rb.velocity = movement;

    }



    #endregion
    private void resetIgnoreGroundTest()
    {
        ignoreGroundTest = false;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;

        // Shows the ground sphere and head box at the sizes the checks use; this throws if either
        // reference is unassigned.
        Gizmos.DrawWireSphere(footSocket.position, groundRaycastDistance / 2);

        Gizmos.DrawCube(_headTestBoxCollider.transform.position, _headTestBoxCollider.size);
    }
}
