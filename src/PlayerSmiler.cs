/*
 * Runs a networked attacker's two-handed attack. The owning client plays the attack at once
 * through PlayerPressAttack and then calls SmilerPressesAttackServerRpc. The server rate-limits
 * the request, tells the other clients to replay the animation, and runs DamageCast after
 * registerDamageAfter seconds. The hands alternate through nextAttackLeft, and canAttack with
 * Invoke timers holds off repeat presses on the local client. One material copy, shared by both
 * hand planes, is swept and faded by a coroutine, while another coroutine eases layer 1 of the
 * model animator in and out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine.VFX;

/*
  Main script that handles Smilers animations and attacks.
 */

public class PlayerSmiler : NetworkBehaviour
{
    #region Animation controls
    
    [Header("Comps")]
    [SerializeField]
    private Animator _modelAnimator;
    [SerializeField] private Animator _handsAnimator;
    [SerializeField] private PlayerMovement _movement;

    [Header("Attack planes comps")] 
    [SerializeField] private GameObject leftPlane;
    [SerializeField] private GameObject rightPlane;
    [SerializeField] private Material handEffectMaterial;
    
    [Header("Attack planes props")]
    [SerializeField] private float initialDelay = 0.25f;
    [SerializeField] private float effectDuration = 0.2f;
    [SerializeField] private float playParticlesDelay = .2f;
    [SerializeField] private float fadeDuration = 0.1f;
    
    
    [SerializeField] private VisualEffect leftHandVFX;
    [SerializeField] private VisualEffect rightHandVFX;
    
    [Header("Attack damage props")]
    [SerializeField]
    bool showSphere = false;
    [SerializeField] private Transform damageSphereCentre;
    [SerializeField] private float damageSphereRadius = 1f;
    [SerializeField] private float registerDamageAfter = 0.5f;
    [SerializeField] private LayerMask checkLayerMask;
    [SerializeField] private VisualEffect damageVFX;

    [Header("Props")] 
    [SerializeField]
    private float attackResetIn = 0.2f;
    [SerializeField] private float resetLayerWeightIn = 0.3f;
    
    [Header("Control")] 
    [SerializeField]
    private bool nextAttackLeft = true;

    [SerializeField] private bool canAttack = true;

    /// <summary>
    /// Server-side cooldown stamp. A request that arrives before this time is dropped, so a client
    /// that skips its own canAttack check still cannot attack faster than attackResetIn.
    /// </summary>
    private float _serverNextAttackTime;

    private void Awake()
    {
        if (damageSphereCentre == null)
        {
            Debug.LogWarning("This needs to be set");
        }

        // Cloning gives this instance its own material, so scrolling and fading it leaves the
        // asset untouched. Both planes share the clone, which works because PlayAttackEffect keeps
        // only one plane active at a time.
        handEffectMaterial = new Material(handEffectMaterial);
        // UV y of 1 is where PlayAttackEffect starts its sweep, and visibility 0 keeps both planes
        // hidden until an attack.
        handEffectMaterial.SetVector(n_UVPosition, new Vector3(0,1));
        handEffectMaterial.SetFloat(n_Visibility, 0);
        leftPlane.GetComponent<Renderer>().material = handEffectMaterial;
        rightPlane.GetComponent<Renderer>().material = handEffectMaterial;
        handEffectMaterial.name = "HandMaterial";

        _movement = GetComponent<PlayerMovement>();
        
        // The hashes are static, so each instance's Awake writes the same values into them; Update
        // and the trigger calls rely on them being set here first.
        h_LAttack = Animator.StringToHash("LAttack");
        h_RAttack = Animator.StringToHash("RAttack");
        
        h_NormalizedSpeed = Animator.StringToHash("NormalizedSpeed");
    }

    void Update()
    {
        // Only the owner drives the hands animator, which matches PlayAttackAnimation triggering
        // the hands animator only for the owner.
        if (IsOwner)
        {
            _handsAnimator.SetFloat(h_NormalizedSpeed, _movement.GetCurrentNormalizedSpeed());
        }
    }

    /// <summary>
    /// Eases layer 1 from its current weight to targetWeight over lerpTime seconds, one step per
    /// frame, then snaps to the target because the loop ends before t reaches 1. For example,
    /// lerpTime 0.1 at 60 fps gives about six steps.
    /// </summary>
    IEnumerator SmoothUpperLayerLerp(float lerpTime, float targetWeight)
    {
        float currentTime = 0f;
        int currentLayer = 1;
        float currentWeight = _modelAnimator.GetLayerWeight(currentLayer);
        while (lerpTime > currentTime)
        {
            float time = currentTime / lerpTime;
            _modelAnimator.SetLayerWeight(currentLayer, Mathf.Lerp(currentWeight, targetWeight, time));
            currentTime += Time.deltaTime;
            yield return null;
        }

        //final value
        _modelAnimator.SetLayerWeight(currentLayer, targetWeight);
    }

    #endregion
    
   
    #region Trigger values

    //trigger values
    private static int h_LAttack;
    private static int h_RAttack;
    
    private static int h_NormalizedSpeed;
    #endregion

    #region RPC's

    [ServerRpc]
    public void SmilerPressesAttackServerRpc(bool leftHand)
    {
        //server side attack rate, same interval as the local attack reset
        if (Time.time < _serverNextAttackTime)
        {
            return;
        }
        // Example with attackResetIn 0.2: a press at 3.0 s sets the stamp to 3.2 s, so a press at
        // 3.1 s is ignored and causes no animation and no damage.
        _serverNextAttackTime = Time.time + attackResetIn;

        //real rpc logic
        PlayAttackAnimationClientRpc(leftHand);
        
        //after a delay check the distance and cast sphere
        Invoke(nameof(DamageCast), registerDamageAfter);
    }

    public void DamageCast()
    {
        // The overlap query runs for any caller, but its results are only acted on when IsServer
        // is true.
        Collider[] playerColliders = Physics.OverlapSphere(damageSphereCentre.position, damageSphereRadius, checkLayerMask);
        if (IsServer)
        {
            foreach (var col in playerColliders)
            {
                if (col.CompareTag("Human"))
                {
                    // Invincibility is checked first, so an invincible target is skipped without
                    // spending its life powerup. A powerup that is consumed also spares the hit.
                    if (col.GetComponent<PlayerNetworkStateManager>().IsInvincible.Value)
                    {
                        continue;
                    }

                    if (col.GetComponent<PlayerPowerupController>().ServerConsumeLifePowerup())
                    {
                        continue;
                    }
                    
                    // The effect RPC is sent once for each human hit, so two victims in one swing
                    // play it twice.
                    DamageCastEffectClientRpc();
                    col.GetComponent<PlayerObjectManager>().ServerPlayerKillSequence();
                    GetComponent<SmilerSoundInducer>().ServerPlayDeathSoundRpc();
                }
            }
        }

    }
    
    [ClientRpc]
    public void DamageCastEffectClientRpc()
    {
         
        if(damageVFX)
        {
            damageVFX.Play();
        }
        else
        {
            Debug.LogWarning("Add effect");
        }

    }

    [ClientRpc]
    public void PlayAttackAnimationClientRpc(bool leftHand)
    {
        // The owner already played this attack in PlayerPressAttack before it sent the server RPC.
        // Playing it again would fire the triggers, flip the hand and restart the timers a second
        // time.
        if(IsOwner) //already done locally
        {
            return;
        }
        PlayAttackAnimation();
      
    }

    /// <summary>
    /// Called on the owner by a press and on the other clients by the RPC. Each peer flips its own
    /// nextAttackLeft.
    /// </summary>
    public void PlayAttackAnimation()
    {
        if (nextAttackLeft)
        {
            _modelAnimator.SetTrigger(h_LAttack);
            if (IsOwner)
            {
                _handsAnimator.SetTrigger(h_LAttack);
            }
        }
        else
        {
            _modelAnimator.SetTrigger(h_RAttack);
            if (IsOwner)
            {
                _handsAnimator.SetTrigger(h_RAttack);
            }
        }

        StartCoroutine(SmoothUpperLayerLerp(0.1f, 1));
        StartCoroutine(PlayAttackEffect(nextAttackLeft));
        
        // canAttack only gates PlayerPressAttack. It reopens after attackResetIn, the same
        // interval as the server cooldown, and the layer weight starts easing back after
        // resetLayerWeightIn.
        canAttack = false;
        nextAttackLeft = !nextAttackLeft;
        Invoke(nameof(ResetLayerWeight), resetLayerWeightIn);
        Invoke(nameof(CanAttackReset), attackResetIn);
    }

    #endregion

    #region Coroutine

    private static string n_UVPosition = "_UVPosition";
    private static string n_Visibility = "_Visibility";

    /// <summary>
    /// After initialDelay, only the chosen hand's plane is shown. Its UV y is swept from 1 to -1
    /// over effectDuration, and that hand's VFX is triggered once progress passes
    /// playParticlesDelay divided by effectDuration. Visibility then fades from 1 to 0 over
    /// fadeDuration and ends at exactly 0.
    /// </summary>
    IEnumerator PlayAttackEffect(bool leftHand)
    {
        yield return new WaitForSeconds(initialDelay);
        VisualEffect vfxSide;
        if(leftHand)
        {
            leftPlane.SetActive(true);
            rightPlane.SetActive(false);
            vfxSide = leftHandVFX;
        }
        else
        {
            leftPlane.SetActive(false);
            rightPlane.SetActive(true);
            vfxSide = rightHandVFX;
        }
        
        float playTimeDuration = effectDuration;
        float accumulatedTime = 0;
        Vector2 uvPos = new Vector2(0, 1);
        
        handEffectMaterial.SetFloat(n_Visibility, 1);
        handEffectMaterial.SetVector(n_UVPosition, uvPos);
        
        var particlesAction = new ExecuteOnce(() => { vfxSide.Play();});
       
        while (playTimeDuration > accumulatedTime)
        {
            float time = accumulatedTime / playTimeDuration;
            uvPos.y = Mathf.Lerp(1, -1, time);
            handEffectMaterial.SetVector(n_UVPosition, uvPos);
            
            if (time > playParticlesDelay / playTimeDuration)
            {
                particlesAction.Execute();
            }
            
            accumulatedTime += Time.deltaTime;
            yield return null;
        }
        
        uvPos.y = 1;

        var fadeDuration = this.fadeDuration;
        accumulatedTime = 0;
        while (fadeDuration > accumulatedTime)
        {
            float time = accumulatedTime / fadeDuration;
            handEffectMaterial.SetFloat(n_Visibility, 1 - time);
            
            accumulatedTime += Time.deltaTime;
            yield return null;
        }

        handEffectMaterial.SetFloat(n_Visibility, 0);
    }

    /// <summary>
    /// Client entry point: it plays the attack locally before the server replies, then sends the
    /// request.
    /// </summary>
    public void PlayerPressAttack() //client
    {
        if (!canAttack)
            return;
        
        //play attack
        PlayAttackAnimation();
        SmilerPressesAttackServerRpc(nextAttackLeft);
    }

    #endregion
    
    #region Regular methods

    /// <summary>
    /// Eases layer 1 back to 0 over 0.2 seconds. PlayAttackAnimation schedules this
    /// resetLayerWeightIn seconds after an attack.
    /// </summary>
    public void ResetLayerWeight()
    {
        StartCoroutine(SmoothUpperLayerLerp(0.2f, 0));
    }

    public void CanAttackReset()
    {
        canAttack = true;
    }


    /// <summary>
    /// Draws the damage sphere in the scene view only when showSphere is on and a centre is
    /// assigned.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (damageSphereCentre && showSphere)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(damageSphereCentre.position, damageSphereRadius);
        }
    }
    
    #endregion
}
