/*
 * An RPC sent to every peer; each peer plays the kill clip locally at a random pitch between 0.8
 * and 1.2, unless its network session is not running.
 */
using Unity.Netcode;
using UnityEngine;

public class SmilerSoundInducer : NetworkBehaviour
{
    [SerializeField]
    private AudioSource aSource;

    [SerializeField]
    private AudioClip killClip;


    [Rpc(SendTo.Everyone)]
    public void ServerPlayDeathSoundRpc()
    {
        if (NetworkManager is null || NetworkManager.IsListening is false)
        {
            return;
        }
        aSource.pitch = Random.Range(0.8f, 1.2f);
        aSource.PlayOneShot(killClip);
    }
}
