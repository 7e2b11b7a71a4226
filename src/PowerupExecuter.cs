/*
 * Drives the timed life of a networked powerup effect attached under a player object. On network
 * spawn it starts a coroutine on each peer. The coroutine waits until server time passes the start
 * time plus preExecuteTime plus the wait, then plays the pre-execution effects and waits
 * preExecuteTime. The owner alone then executes the effect, every peer plays the post-activation
 * effects, and after powerupDuration it cleans up and raises cleanUpSignalFired. Reparenting
 * rebinds a listener on the parent's IsDead variable so subclasses hear alive changes. Until
 * InitPowerup or InitPowerupInternal sets a start time, the schedule never advances.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public abstract class PowerupExecuter : NetworkBehaviour
{
    [Header("Generic Powerup Settings")]
    [SerializeField] protected float powerupDuration = 2;

    [SerializeField] protected float preExecuteTime = 0.1f;

    [Header("Generic Runtime")]
    [SerializeField] private NetworkVariable<float> startTime = new(float.MaxValue);

    [SerializeField] protected NetworkVariable<float> timeToWaitBeforeExecution = new();

    [Header("Components")]
    [SerializeField] protected AudioSource _aSource;

    [SerializeField] protected PowerupsList powerupsList;

    [Header("Sound Stuff")]
    [SerializeField] protected AudioClip powerupActivationSound;

    [SerializeField] private PlayerNetworkStateManager ownerNetworkState;
    /// <summary>
    /// Set true only after CleanUp has run; subclasses check it in NewAliveState so a revive after
    /// the effect ended does not restart the visuals.
    /// </summary>
    public bool cleanUpSignalFired;

    public void Awake()
    {
        // Runs as soon as the object is created, before network spawn, so the activation sound
        // plays on every instance.
        _aSource.clip = powerupActivationSound;
        _aSource.Play();
    }

    public override void OnNetworkSpawn()
    {
        SpawnEvent();
        // Started on every peer, not only the owner; ExecutePowerup is the only step gated on
        // IsOwner.
        StartCoroutine(SchedulePowerupExecution());
    }

    protected virtual void SpawnEvent() { }

    public override void OnNetworkObjectParentChanged(NetworkObject parentNetworkObject)
    {
        // The last owner's handler is removed, so only the current owner drives this powerup.
        if (ownerNetworkState)
            ownerNetworkState.IsDead.OnValueChanged -= NewAliveState;
        if (parentNetworkObject != null)
        {
            Debug.Log("Owner ID:" + parentNetworkObject.OwnerClientId.ToString());
            ownerNetworkState = parentNetworkObject.GetComponent<PlayerNetworkStateManager>();
            // Unsubscribed again in OnNetworkDespawn.
            ownerNetworkState.IsDead.OnValueChanged += NewAliveState;
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        if (ownerNetworkState)
            ownerNetworkState.IsDead.OnValueChanged -= NewAliveState;
    }

    private void NewAliveState(bool old, bool newVal)
    {
        // Turns the dead flag into an alive flag: IsDead becoming true reaches subclasses as alive
        // == false.
        NewAliveState(!newVal);
    }

    protected virtual void NewAliveState(bool alive) { }

    private IEnumerator SchedulePowerupExecution()
    {
        yield return new WaitUntil(ActivtionCondition);
        PreExecutionEffectsRpc();
        yield return new WaitForSeconds(preExecuteTime);
        // Pre- and post-activation effects run on every peer running this coroutine, but the
        // gameplay effect is applied once, by the owner.
        if (IsOwner)
            ExecutePowerup();
        PlayPostActivationEffectsRpc();
        yield return new WaitForSeconds(powerupDuration);
        CleanUp();
        cleanUpSignalFired = true;
    }

    private bool ActivtionCondition()
    {
        // Example: startTime 10, preExecuteTime 0.1 and wait 2 make this true once server time
        // exceeds 12.1.
        return NetworkManager.ServerTime.TimeAsFloat - startTime.Value - preExecuteTime > timeToWaitBeforeExecution.Value;
    }

    // every powerup can be initialized on the server by outside sources....
    public void InitPowerup(float startTime, float timeToWait)
    {
        this.startTime.Value = startTime;
        timeToWaitBeforeExecution.Value = timeToWait;
    }

    public virtual void InitPowerupInternal(float startTime)
    {
        // Only the start time is written, so the wait keeps whatever value it already holds, 0 by
        // default.
        this.startTime.Value = startTime;
    }

    public void SetOwnerNetworkState(PlayerNetworkStateManager ownerStateManager)
    {
        ownerNetworkState = ownerStateManager;
    }

    public void SetTimeToWait(float timeToWait)
    {
        timeToWaitBeforeExecution.Value = timeToWait;
    }
    

    // this is called at the start of the execution. before any networked execution
    public abstract void PreExecutionEffectsRpc();

    // this is called to actually execute the effect.
    public abstract void ExecutePowerup();

    //can be empty
    // this is expected to play even on the clients.
    public abstract void PlayPostActivationEffectsRpc();

    public abstract void CleanUp();

    public float GetProgress(float currentTime)
    {
        // Counts from startTime, so it includes the wait and pre-execute time and is not clamped.
        // Example: start 10, duration 2, current 11 gives 0.5, and later times go above 1.
        return (currentTime - startTime.Value) / powerupDuration;
    }
}
