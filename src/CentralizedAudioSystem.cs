/*
 * Keeps one persistent interface-sound player that is reached through Instance. Clips play as
 * one-shots, so overlapping sounds don't cut each other off.
 */
using UnityEngine;

/// <summary>
/// Plays the game's interface sounds from one source.
/// </summary>
public class CentralizedAudioSystem : MonoBehaviour
{
    public static CentralizedAudioSystem Instance;

    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip keyPickupClip;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void PlayKeyPickupSound()
    {
        audioSource.PlayOneShot(keyPickupClip);
    }
}
