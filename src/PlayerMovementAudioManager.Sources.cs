using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

public partial class PlayerMovementAudioManager
{
    /// <summary>
    /// Fades the looping footstep source of one move state in or out on every peer; Idle has no
    /// source.
    /// </summary>
    [Rpc(SendTo.Everyone, RequireOwnership = true)]
    public void EnableSingleAudioSourceRpc(PlayerMovement.PlayerMovementState state, bool enable)
    {
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        AudioSource source = ConvertStateToAudioSource(state);
        if (source == null) return;

        // A fade still running would otherwise stop the source after it was turned back on.
        source.DOKill();
        if (enable)
        {
            source.DOFade(1, fadeOutDuration);
            if (!source.isPlaying) source.Play();
            lastAssignedMoveState = state;
        }
        else
        {
            source.DOFade(0, fadeOutDuration).onComplete = () => source.Stop();
        }
    }
}
