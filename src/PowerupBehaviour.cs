/*
 * Networked pickup point. SpawnNewPowerupRpc makes every client instantiate that type's visual as
 * a child and play the appear sound, and the pickup becomes collidable only after the reveal
 * finishes. On the server, a player entering the trigger disables the collider, tells all clients
 * to hide the visual, and passes the type to the player's controller. After timeBeforeCleanup it
 * despawns this object and runs the action set through Server_AttachCollisionAction.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class PowerupBehaviour : NetworkBehaviour
{
    [SerializeField] AudioSource _aSource;
    [SerializeField] AudioClip _appearAudioClip;
    [SerializeField] AudioClip _catchAudioClip;

    [SerializeField] float timeBeforeCleanup = 5f;

    /// <summary>
    /// Set on every instance by the reveal and hide coroutines, but only the server's copy is
    /// checked in OnTriggerEnter.
    /// </summary>
    [SerializeField] bool IsCollidable; // Activated by the server

    [Header("Obtained At Runtime")]
    [SerializeField] PowerupType powerupType;
    [SerializeField] GameObject powerupPrefabToSpawn;

    UnityAction OnPowerupCollision;

    [SerializeField] Transform spawnedPowerupTransform;

    [SerializeField] PowerupVisualManager _powerupVisualManager;

    public void Server_AttachCollisionAction(UnityAction ResolvePowerup)
    {
        OnPowerupCollision = ResolvePowerup;
    }

    [Rpc(SendTo.Everyone)]
    public void HidePowerupRpc()
    {
        StartCoroutine(AnimateOut());
    }

    [Rpc(SendTo.Everyone)]
    public void SpawnNewPowerupRpc(PowerupType type)
    {
        powerupType = type;
        powerupPrefabToSpawn = PowerupGameManager.instance.AquireCorrespondingPrefab(type);
        StartCoroutine(StartAndAnimatePowerup());
    }

    IEnumerator StartAndAnimatePowerup()
    {
        GameObject spawnedPowerup = Instantiate(powerupPrefabToSpawn, transform);
        spawnedPowerupTransform = spawnedPowerup.transform;
        _powerupVisualManager = spawnedPowerup.GetComponent<PowerupVisualManager>();
        // A random pitch between 0.95 and 1.05 varies each appearance.
        _aSource.pitch = Random.Range(0.95f, 1.05f);
        _aSource.PlayOneShot(_appearAudioClip);

        yield return _powerupVisualManager.Reveal();

        IsCollidable = true;
    }

    IEnumerator AnimateOut()
    {
        IsCollidable = false;
        _aSource.Stop();
        _aSource.PlayOneShot(_catchAudioClip, 1f);

        yield return _powerupVisualManager.Hide();
    }

    public void OnTriggerEnter(Collider other)
    {
        // IsCollidable is false until the reveal ends and again once hiding starts. Together with
        // disabling the collider, this prevents a second pickup.
        if (IsServer && other.gameObject.GetComponent<PlayerMovement>() && IsCollidable == true)
        {
            GetComponent<CapsuleCollider>().enabled = false;
            HidePowerupRpc();
            StartCoroutine(Server_ScheduleDeletion());

            // The pickup is used up even if the controller's compatibility or cap checks then
            // refuse the powerup.
            var powerupController = other.gameObject.GetComponent<PlayerPowerupController>();
            powerupController.Server_NewPowerupAquired(powerupType);
        }
    }

    IEnumerator Server_ScheduleDeletion()
    {
        yield return new WaitForSeconds(timeBeforeCleanup);

        // Unity delays object destruction until the end of the frame, so the action below still
        // runs after despawn.
        GetComponent<NetworkObject>().Despawn();
        OnPowerupCollision.Invoke();
    }
}
