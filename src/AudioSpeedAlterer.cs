/*
 * Maps each movement direction to a pitch on one audio source, so steps sound slower as the player
 * moves away from forward. The pitch changes only when NewMoveDirection is called.
 */
using UnityEngine;

/// <summary>
/// Slows a footstep source down for sideways and backwards steps.
/// </summary>
public class AudioSpeedAlterer : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private float forwardPitch = 1f;
    [SerializeField] private float sidewaysPitch = 0.85f;
    [SerializeField] private float backwardsPitch = 0.7f;

    public void NewMoveDirection(MoveDirection direction)
    {
        // A direction outside these three cases leaves the pitch as it was.
        switch (direction)
        {
            case MoveDirection.FORWARD:
                audioSource.pitch = forwardPitch;
                break;
            case MoveDirection.SIDEWAYS:
                audioSource.pitch = sidewaysPitch;
                break;
            case MoveDirection.BACKWARDS:
                audioSource.pitch = backwardsPitch;
                break;
        }
    }
}
