/*
 * Plays footstep, slide, jump and land sounds for a networked player. Only the owner listens to
 * PlayerMovement events and polls its state in Update. It sends every change through Rpcs to
 * everyone, so each client fades or plays the same AudioSources locally. The movement direction
 * travels in an owner-written NetworkVariable, and its change callback, registered on every copy,
 * passes the direction to the three ground sources. Ground loops fade out on takeoff and slide
 * start, and the current movement state is handed back to EnableSingleAudioSourceRpc on landing
 * and slide end.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using DG.Tweening;

public partial class PlayerMovementAudioManager : NetworkBehaviour
{
    [SerializeField] private float fadeOutDuration = .1f;
    [SerializeField] private float slideFadeDuration = .1f;

    [Header("Player Components")]
    [SerializeField] private PlayerMovement _movement;
    /// <summary>
    /// The owner is the only writer and everyone can read it, so each client's OnValueChanged
    /// callback sees the owner's direction.
    /// </summary>
    private NetworkVariable<MoveDirection> isForwardComponentPresent = new(MoveDirection.FORWARD, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    [Header("Audio Sources")]
    [SerializeField] private AudioSource crouchAudioSource;
    [SerializeField] private AudioSource walkAudioSource;
    [SerializeField] private AudioSource runAudioSource;

    [Header("Played With Triggers")]
    [SerializeField] private AudioSource slideSource;
    [SerializeField] private AudioSource jumpEventsSource;

    [SerializeField] private AudioClip[] jumpClips;
    [SerializeField] private AudioClip[] landClips;

    private bool isSliding = false;

    [Header("State information")]
    [SerializeField] private PlayerMovement.PlayerMovementState lastFrameMoveState = PlayerMovement.PlayerMovementState.Idle;
    [SerializeField] private PlayerMovement.PlayerMovementState lastAssignedMoveState = PlayerMovement.PlayerMovementState.Idle;

    public override void OnNetworkSpawn()
    {
        // Registered before the owner check so that non-owner copies also react to the direction
        // the owner syncs.
        isForwardComponentPresent.OnValueChanged += SideWayAudioSpeedReduction;

        if (!IsOwner) return;

        // Event wiring and the work in Update happen only on the owner; other clients receive the
        // results through the Rpcs.
        _movement = GetComponent<PlayerMovement>();

        // On takeoff, the ground loops fade out on all clients and a random jump clip plays.
        _movement.OnJump.AddListener(() =>
        {
            EnableGroundAudioRpc(false);
            PlayJumpLandAudioRpc(true);
        });
        _movement.OnLand.AddListener(() =>
        {
            // A landing that happens during a slide plays neither footsteps nor the land clip; the
            // slide-finished handler restarts ground audio instead.
            if (isSliding == false)
            {
                PlayCurrentMoveStateAudio();
                PlayJumpLandAudioRpc(false);
            }
        });

        _movement.OnSlideStart.AddListener(() =>
        {
            EnableGroundAudioRpc(false);
            SlideSoundWaitTask = StartCoroutine(WaitForGroundedThenPlaySlide());
            isSliding = true;
        });
        _movement.OnSlideFinished.AddListener(() =>
        {
            // Cancels a pending WaitForGroundedThenPlaySlide, so a slide that ends before
            // touchdown never starts the slide loop late.
            StopAllCoroutines();
            EnableSlidingSoundRpc(false);
            PlayCurrentMoveStateAudio();
            isSliding = false;
        });




        // Ground sources begin faded out and stopped until a state change enables one.
        EnableGroundAudioRpc(false);

    }

    public void Update()
    {
        if (!IsOwner) return;

        // Airborne and sliding frames skip state tracking, so lastFrameMoveState keeps its
        // pre-jump value and Update compares against it on the first grounded frame.
        if (_movement.IsGrounded == false)
        {
            return;
        }

        if (_movement.IsSliding == true) return;

        var moveState = _movement.GetMovementCurrentState();

        if (lastFrameMoveState != moveState)
        {
            PlayerGroundedAudioChanged(lastFrameMoveState, moveState);
        }

        // The direction is updated only while there is input, so releasing the stick keeps the
        // last direction.
        if (_movement.PlayerInput != Vector2.zero)
        {
            // The y axis is checked first. Input (0.3, 0.8) gives FORWARD, (0.9, 0.2) gives
            // SIDEWAYS, and (0.5, 0.5) matches no branch and stays BACKWARDS.
            MoveDirection direction = MoveDirection.BACKWARDS;
            if (_movement.PlayerInput.y > .6f)
            {
                direction = MoveDirection.FORWARD;
            }
            else if (_movement.PlayerInput.y < -.6f)
            {
                direction = MoveDirection.BACKWARDS;
            }
            else if (Mathf.Abs(_movement.PlayerInput.x) > .6f)
            {
                direction = MoveDirection.SIDEWAYS;
            }

            // Writing only on change avoids a network update every frame.
            if (direction != isForwardComponentPresent.Value)
            {
                isForwardComponentPresent.Value = direction;
            }
        }

        lastFrameMoveState = moveState;
    }

    Coroutine SlideSoundWaitTask;

    IEnumerator WaitForGroundedThenPlaySlide()
    {
        // CanJump serves as the grounded test here, so a slide that starts mid-air stays silent
        // until touchdown.
        yield return new WaitUntil(() => _movement.CanJump == true);
        EnableSlidingSoundRpc(true);
    }

    public void SideWayAudioSpeedReduction(MoveDirection old, MoveDirection newVal)
    {
        // Each ground source must carry an AudioSpeedAlterer component, or this throws.
        runAudioSource.GetComponent<AudioSpeedAlterer>().NewMoveDirection(newVal);
        walkAudioSource.GetComponent<AudioSpeedAlterer>().NewMoveDirection(newVal);
        crouchAudioSource.GetComponent<AudioSpeedAlterer>().NewMoveDirection(newVal);
    }

    private void PlayCurrentMoveStateAudio()
    {
        var currentMoveState = _movement.GetMovementCurrentState();
        EnableSingleAudioSourceRpc(currentMoveState, true);
    }

    public void PlayerGroundedAudioChanged(PlayerMovement.PlayerMovementState oldState, PlayerMovement.PlayerMovementState newState)
    {
        // Two separate Rpcs go out, first turning off the old state's source and then turning on
        // the new one.
        EnableSingleAudioSourceRpc(oldState, false);

        EnableSingleAudioSourceRpc(newState, true);
    }


    [Rpc(SendTo.Everyone, RequireOwnership = true)]
    public void EnableGroundAudioRpc(bool enable)
    {
        // Skips playback when no NetworkManager is listening.
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (enable)
        {
            crouchAudioSource.DOFade(1, fadeOutDuration);
            walkAudioSource.DOFade(1, fadeOutDuration);
            runAudioSource.DOFade(1, fadeOutDuration);

        }
        else
        {
            // The source stops only after its fade reaches zero, which avoids an audible cut.
            crouchAudioSource.DOFade(0, fadeOutDuration).onComplete = () => crouchAudioSource.Stop();
            walkAudioSource.DOFade(0, fadeOutDuration).onComplete = () => walkAudioSource.Stop();
            runAudioSource.DOFade(0, fadeOutDuration).onComplete = () => runAudioSource.Stop();

        }

        lastAssignedMoveState = PlayerMovement.PlayerMovementState.Idle;
    }

    [Rpc(SendTo.Everyone, RequireOwnership = true)]
    public void EnableSlidingSoundRpc(bool enable)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        if (enable)
        {
            // DOKill cancels any running fade-out, so its onComplete Stop cannot cut the sound
            // that restarts below.
            slideSource.DOKill();
            slideSource.DOFade(1, slideFadeDuration);

            slideSource.Stop();
            // Playback starts at a random point in the first half of the clip. For example, a 4 s
            // clip starts between 0 and 2 s, so repeated slides vary.
            float exitPoint = Random.Range(0, slideSource.clip.length / 2);
            Debug.Log(exitPoint);
            slideSource.time = exitPoint;
            slideSource.Play();
        }
        else
        {
            slideSource.DOFade(0, slideFadeDuration).onComplete = () => slideSource.Stop();
        }
    }

    [Rpc(SendTo.Everyone, RequireOwnership = true)]
    public void PlayJumpLandAudioRpc(bool jump)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        Random.Range(0, landClips.Length);
        // The jump and land one-shots both use a random pitch between 0.8 and 1.2.
        float pitch = Random.Range(.8f, 1.2f);
        jumpEventsSource.pitch = pitch;

        if (jump == false)
            jumpEventsSource.PlayOneShot(landClips[Random.Range(0, landClips.Length)]);
        else
            jumpEventsSource.PlayOneShot(jumpClips[Random.Range(0, jumpClips.Length)]);
    }

    /// <summary>
    /// Maps a movement state to its looping source. Idle and unlisted states return null, so
    /// callers must handle null.
    /// </summary>
    public AudioSource ConvertStateToAudioSource(PlayerMovement.PlayerMovementState state)
    {
        switch (state)
        {
            case PlayerMovement.PlayerMovementState.Idle:
                return null;
            case PlayerMovement.PlayerMovementState.Crouch:
                return crouchAudioSource;
            case PlayerMovement.PlayerMovementState.Walk:
                return walkAudioSource;
            case PlayerMovement.PlayerMovementState.Run:
                return runAudioSource;
            default:
                return null;
        }
    }
}
