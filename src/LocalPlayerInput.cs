using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Gathers keyboard, gamepad and Android touch input into current values and events for movement
/// and camera code.
/// </summary>
public class LocalPlayerInput : MonoBehaviour
{
    [Header("Events")]
    public UnityEvent JumpPressed;
    public UnityEvent RunPressed;
    public UnityEvent CrouchPressed;
    public UnityEvent CrouchRelease;
    public UnityEvent AttackPressed;
    public UnityEvent EmotePressed;
    public UnityEvent InteractPressed;
    public UnityEvent RunLockPressed;
    public UnityEvent RunLocReleased;

    [Space(10)]
    [Header("Components")]
    private MyPlayerInput _playerInput;

    [Space(10)]
    [Header("Player Current Inputs")]
    [SerializeField] private Vector2 _movementInput;
    [SerializeField] private Vector2 _aimDeltaInput;
    [SerializeField] private bool isPressingJump;
    [SerializeField] private bool isPressingRun;
    [SerializeField] private bool isPressingCrouch;
    [SerializeField] private bool isRunLocked;
    [SerializeField] private bool isPressingInteract;

    private int leftFingerId; // Finger ID of the left touch
    private int rightFingerId; // Finger ID of the right touch
    private float halfScreenWidth;

    // Touch start position for the left finger
    private Vector2 moveTouchStartPosition;
    [SerializeField] private bool allowMobileAimInput = true;

    public Vector2 MovementInput { get { return _movementInput; } }
    public Vector2 AimInput { get { return _aimDeltaInput; } }
    public bool IsPressingJump { get { return isPressingJump; } }
    public bool IsPressingRun { get { return isPressingRun; } }
    public bool IsPressingCrouch { get { return isPressingCrouch; } }
    public bool IsRunLocked { get { return isRunLocked; } }
    public bool IsPressingInteract { get { return isPressingInteract; } }


    private void OnEnable()
    {
        // A new input asset is built on each enable, and OnEnable is the only place it is created,
        // so the aim lock methods need the component to have been enabled first. The asset of the
        // last enable is destroyed.
        _playerInput?.Dispose();
        _playerInput = new MyPlayerInput();
        _playerInput.Enable();

        // Started, performed and canceled all feed the setter, so release writes the zero value
        // back.
        _playerInput.Game.Movement.started += ctx => SetMoveInput(ctx.ReadValue<Vector2>());
        _playerInput.Game.Movement.performed += ctx => SetMoveInput(ctx.ReadValue<Vector2>());
        _playerInput.Game.Movement.canceled += ctx => SetMoveInput(ctx.ReadValue<Vector2>());
        _playerInput.Game.Aiming.started += ctx => SetAimInput(ctx.ReadValue<Vector2>());
        _playerInput.Game.Aiming.performed += ctx => SetAimInput(ctx.ReadValue<Vector2>());
        _playerInput.Game.Aiming.canceled += ctx => SetAimInput(ctx.ReadValue<Vector2>());
        // Only started raises the event, so a held button fires it once per press.
        _playerInput.Game.Jump.started += ctx => { SetJumpFlag(true); JumpPressed.Invoke(); };
        _playerInput.Game.Jump.performed += ctx => SetJumpFlag(true);
        _playerInput.Game.Jump.canceled += ctx => SetJumpFlag(false);
        _playerInput.Game.Run.started += ctx => { SetRunFlag(true); RunPressed.Invoke(); };
        _playerInput.Game.Run.performed += ctx => SetRunFlag(true);
        _playerInput.Game.Run.canceled += ctx => SetRunFlag(false);
        _playerInput.Game.Crouch.started += ctx => { SetCrouchFlag(true); CrouchPressed.Invoke(); };
        _playerInput.Game.Crouch.performed += ctx => SetCrouchFlag(true);
        _playerInput.Game.Crouch.canceled += ctx => { SetCrouchFlag(false); CrouchRelease.Invoke(); };
        // Interact has no performed handler; the flag is true from start until cancel.
        _playerInput.Game.Interact.started += ctx => { InteractPressed.Invoke(); isPressingInteract = true; };
        _playerInput.Game.Interact.canceled += ctx => isPressingInteract = false;
        _playerInput.Game.Attack.started += ctx => { AttackPressed.Invoke(); };
        _playerInput.Game.Emote.started += ctx => { EmotePressed.Invoke(); };
        _playerInput.Game.RunLock.started += ctx => { isRunLocked = true; RunLockPressed.Invoke(); };
        _playerInput.Game.RunLock.canceled += ctx => { isRunLocked = false; RunLocReleased.Invoke(); };
        allowMobileAimInput = true;
    }

    private void OnDisable()
    {
        _playerInput.Disable();
        // Zeroing here stops a held stick or drag from leaving stale values while disabled.
        SetAimInput(Vector2.zero);
        SetMoveInput(Vector2.zero);
        allowMobileAimInput = false;
    }

    private void SetMoveInput(Vector2 newMoveInput)
    {
        _movementInput = newMoveInput;
    }
    private void SetAimInput(Vector2 newAimInput)
    {
        _aimDeltaInput = newAimInput;
    }
    private void SetJumpFlag(bool IsPressed)
    {
        isPressingJump = IsPressed;
    }
    private void SetRunFlag(bool IsPressed)
    {
        isPressingRun = IsPressed;
    }
    private void SetCrouchFlag(bool IsPressed)
    {
        isPressingCrouch = IsPressed;
    }

    /// <summary>
    /// Toggles between locked and unlocked based on whether the aiming action is enabled.
    /// </summary>
    public void LockAim()
    {
        if (_playerInput.Game.Aiming.enabled)
        {
            _playerInput.Game.Aiming.Disable();
            allowMobileAimInput = false;
        }
        else
        {
            _playerInput.Game.Aiming.Enable();
            allowMobileAimInput = true;
        }
    }

    public void SetLockAimState(bool locked)
    {
        if (locked)
        {
            _playerInput.Game.Aiming.Disable();
            allowMobileAimInput = false;
        }
        else
        {
            _playerInput.Game.Aiming.Enable();
            allowMobileAimInput = true;
        }
    }

    public void UnlockAim()
    {
        _playerInput.Game.Aiming.Enable();
        allowMobileAimInput = true;
    }

    private void Start()
    {
        // -1 means no finger is tracked; a touch is claimed only while its side is still -1.
        leftFingerId = -1;
        rightFingerId = -1;
    }

    // Update is called once per frame
    private void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            GetTouchInput();

            // Touch aim is still read but cleared every frame while aim is locked.
            if (!allowMobileAimInput)
                SetAimInput(Vector2.zero);
        }
    }

    private void GetTouchInput()
    {
        // Iterate over all current touches on the screen
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            // A touch exactly on the midline matches neither side and is ignored.
            halfScreenWidth = Screen.width / 2;

            // Check each touch's phase
            switch (t.phase)
            {
                case TouchPhase.Began:
                    // If the touch began on the left half of the screen then use it
                    if (t.position.x < halfScreenWidth && leftFingerId == -1)
                    {
                        // Start tracking the left touch
                        leftFingerId = t.fingerId;

                        // Set the touch start position for movement
                        moveTouchStartPosition = t.position;
                    }
                    // If the touch began on the right half of the screen...
                    else if (t.position.x > halfScreenWidth && rightFingerId == -1)
                    {
                        // ... start tracking the right touch
                        rightFingerId = t.fingerId;
                    }
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    // Only the tracked finger on its own side resets its input; other fingers are
                    // ignored.
                    if (t.fingerId == leftFingerId)
                    {
                        // Stop tracking the left finger if it was lifted
                        leftFingerId = -1;
                        SetMoveInput(Vector2.zero);
                        Debug.Log("Stopped tracking left finger");
                    }
                    else if (t.fingerId == rightFingerId)
                    {
                        // Stop tracking the right finger if it was lifted
                        rightFingerId = -1;
                        SetAimInput(Vector2.zero);
                        Debug.Log("Stopped tracking right finger");
                    }
                    break;
                case TouchPhase.Moved:
                    // Get input for looking around
                    if (t.fingerId == rightFingerId)
                    {
                        // Aim is the per-frame pixel delta, so turning speed follows finger speed.
                        SetAimInput(t.deltaPosition);
                    }
                    // Get input for moving around
                    else if (t.fingerId == leftFingerId)
                    {
                        // Direction from where the left finger first touched; normalizing gives
                        // full speed at any distance, e.g. 30 px right gives (1, 0).
                        Vector2 deltaMove = t.position - moveTouchStartPosition;
                        SetMoveInput(deltaMove.normalized);
                    }
                    break;
                case TouchPhase.Stationary:
                    // If the looking finger is stationary, reset the aim input to zero
                    if (t.fingerId == rightFingerId)
                    {
                        // Without this, the last move delta would keep turning the camera while
                        // the finger rests.
                        SetAimInput(Vector2.zero);
                    }
                    break;
            }
        }
    }
}
