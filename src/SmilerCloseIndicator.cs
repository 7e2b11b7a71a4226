/*
 * Sets the _CurrentScroll value on two UI image materials to warn a non-smiler player how close
 * and in which direction the nearest player with a PlayerSmiler is. A single instance survives
 * scene loads. StartScanning picks the local aim pivot, starts two coroutines for non-smiler
 * players and hooks UpdateCam to scene load and unload. FindSmilers rescans for the nearest smiler
 * and sets updateUrgancyTime, and UpdateEffectValues reads that shared state to write each side's
 * value from distance and direction. StopScanning ends both loops and resets the materials to the
 * far value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/*
 * CLose but far effect thingy. Used in the named task
 */
public class SmilerCloseIndicator : MonoBehaviour
{
    #region Props

    //controlling vals
    [Header("Controlling values")]
    [SerializeField] private float listOfPlayersUpdater = 0.5f;
    
    [SerializeField] private float minUrgencyTime = 0f;
    [SerializeField] private float maxUrgencyTime = 0.1f;
    [SerializeField] private float updateUrgancyTime = 0.1f;
    
    [SerializeField] private float smilerTriggerDistance = 15;
    [SerializeField] private float fullStrengthDistance = 10;
    [SerializeField] private float distanceCorrection = 0.15f;

    [Header("Controlling values")]
    [SerializeField] private float farEffectScrollValue = 1;
    [SerializeField] private float closeForwardEffectScrollValue = 0.2f;
    [SerializeField] private float sideEffectScrollValue = 0.3f;
    
    [SerializeField] private AnimationCurve attenuationCurve;
    
    //comps
    [Header("Comps")]
    [SerializeField] private Material leftMaterial;
    [SerializeField] private Material rightMaterial;

    //runtime stuff
    [Header("Runtime")]
    [SerializeField] private Transform aimPivot;
    [SerializeField] private List<PlayerObjectManager> listOfSmilers = new List<PlayerObjectManager>();
    [SerializeField] private float closetSmilerDistance = float.MaxValue;
    [SerializeField] private PlayerMovement closestSmiler;
    
    //singleton
    public static SmilerCloseIndicator Instance;

    #endregion
   
    private void Awake()
    {
        // The newest instance wins: the previous instance's whole object is destroyed.
        if (Instance != null)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // The materials come from the Images on the first two children, so child order decides
        // which one is the left side.
        leftMaterial = transform.GetChild(0).GetComponent<Image>().material;
        rightMaterial = transform.GetChild(1).GetComponent<Image>().material;
    }

    /// <summary>
    /// Rebinds the canvas to the current main camera and resets both sides to farEffectScrollValue,
    /// which is the reading at or beyond smilerTriggerDistance.
    /// </summary>
    public void UpdateCam()
    {
        //cant set this by the inspector for some reason
        GetComponent<Canvas>().worldCamera = Camera.main;
        GetComponent<Canvas>().planeDistance = 0.4f; //also comes from the ui manager. lost the reference between installs

        leftMaterial.SetFloat("_CurrentScroll", farEffectScrollValue);
        rightMaterial.SetFloat("_CurrentScroll", farEffectScrollValue);
    }

    public void StartScanning(Transform localPlayer)
    {
        // Uses PlayerMovement's pivot, or SpectatorMovement's pivot when there is no
        // PlayerMovement, so the player needs one of the two.
        aimPivot = localPlayer.GetComponent<PlayerMovement>()
            ? localPlayer.GetComponent<PlayerMovement>().aimingPivot
            : localPlayer.GetComponent<SpectatorMovement>().aimingPivot;

        if (!localPlayer.GetComponent<PlayerSmiler>()) //only for non smiler players
        {
            StartCoroutine(FindSmilers());
            StartCoroutine(UpdateEffectValues());
        }

        // The listeners of an earlier call are removed first, so UpdateCam runs once per event.
        ServerGameManager.Instance.sceneLoad.RemoveListener(UpdateCam);
        ServerGameManager.Instance.sceneUnload.RemoveListener(UpdateCam);
        ServerGameManager.Instance.sceneLoad.AddListener(UpdateCam);
        ServerGameManager.Instance.sceneUnload.AddListener(UpdateCam);
        
        UpdateCam();
    }

    /// <summary>
    /// StopAllCoroutines ends both scanning loops, and any other coroutine on this component.
    /// </summary>
    public void StopScanning()
    {
        StopAllCoroutines();
        
        leftMaterial.SetFloat("_CurrentScroll", farEffectScrollValue);
        rightMaterial.SetFloat("_CurrentScroll", farEffectScrollValue);
    }

    #region Coroutines

    IEnumerator FindSmilers()
    {
        // Distances here are measured from the pivot's parent, while UpdateEffectValues measures
        // from the pivot itself.
        var playerTransform = aimPivot.parent;
        
        while (true)
        {
            listOfSmilers = FindObjectsOfType<PlayerObjectManager>().Where(pom => pom.GetComponent<PlayerSmiler>()).ToList();
            float dist = float.MaxValue;
            listOfSmilers.ForEach(smiler =>
            {
                Vector3 distanceVector = smiler.transform.position - playerTransform.transform.position;
                float distVectorMag = distanceVector.magnitude;
                //check for the closest one becomes public with the distance of it
                if (distVectorMag < dist)
                {
                    dist = distVectorMag;
                    // dist starts at the maximum value, so the first smiler always takes the slot.
                    // Each closer one then overwrites it, leaving the nearest after the pass.
                    closetSmilerDistance = dist;
                    closestSmiler = smiler.GetComponent<PlayerMovement>();
                }
            });

            // With no smilers found, clearing closestSmiler stops UpdateEffectValues from writing,
            // and the maximum distance clamps t below to 1.
            if (listOfSmilers.Count == 0)
            {
                closestSmiler = null;
                closetSmilerDistance = float.MaxValue;
            }

            // Example with smilerTriggerDistance 15: a smiler at 7.5 gives t 0.5 and a wait of
            // lerp(0, 0.1, 0.5) = 0.05 s. At 15 or farther the wait is 0.1 s.
            float t = Mathf.InverseLerp(0, smilerTriggerDistance, closetSmilerDistance);
            updateUrgancyTime = Mathf.Lerp(minUrgencyTime, maxUrgencyTime, t);
            
            yield return new WaitForSeconds(listOfPlayersUpdater);
        }
    }

    IEnumerator UpdateEffectValues()
    {
        while (true)
        {
            if (closestSmiler)
            {
                Vector3 delta = closestSmiler.transform.position - aimPivot.position;
                // Strength is 0 at fullStrengthDistance or closer and 1 at smilerTriggerDistance
                // or farther. For example, distance 12.65 minus 0.15 gives 12.5, which is strength
                // 0.5 with 10 and 15.
                float effectStrength =
                    Mathf.InverseLerp(fullStrengthDistance, smilerTriggerDistance, delta.magnitude - distanceCorrection); 
                //vals are swapped because it controls the blur opposite to how i wanted
                 print(effectStrength);
                 // At strength 0.5 with the defaults, sideScroll is lerp(0.3, 1, 0.5) = 0.65 and
                 // the forward value is lerp(0.2, 1, 0.5) = 0.6.
                 float sideScroll = Mathf.Lerp(sideEffectScrollValue, farEffectScrollValue, effectStrength);
                var farLerpedValue = Mathf.Lerp(closeForwardEffectScrollValue, farEffectScrollValue, effectStrength);
                 
                // Height is dropped so that the dots measure only horizontal direction against the
                // pivot's right axis. The left dot is always the negative of the right dot.
                Vector3 deltaNormalized = Helpers.SetVectorY(delta, 0).normalized;
                float rightDot = Vector3.Dot(deltaNormalized, aimPivot.right);
                float leftDot = Vector3.Dot(deltaNormalized, -aimPivot.right);
                // A dot of 1 means the smiler lies straight toward that side and gives the forward
                // value. A dot of 0 or less clamps to sideScroll.
                var rightReading =
                    Mathf.Lerp(farLerpedValue, sideScroll, 1 - rightDot);
                var leftReading = Mathf.Lerp(farLerpedValue, sideScroll, 1 - leftDot);
 
                // An empty curve skips attenuation. Otherwise the curve's output at each side's
                // dot blends from the far value (0) to the full reading (1).
                if (attenuationCurve.length > 0)
                {
                    float rightAttenuation = attenuationCurve.Evaluate(rightDot);
                    float leftAttenuation = attenuationCurve.Evaluate(leftDot);
                    
                    rightReading = Mathf.Lerp(farEffectScrollValue, rightReading, rightAttenuation);
                    leftReading = Mathf.Lerp(farEffectScrollValue, leftReading, leftAttenuation);
                }

                // With the setting off, both sides show the far value and the loop waits a second
                // before checking again.
                if (!GenericGameSettings.Instance.ShowSmilerEffect)
                {
                    leftMaterial.SetFloat("_CurrentScroll", farEffectScrollValue);
                    rightMaterial.SetFloat("_CurrentScroll", farEffectScrollValue);
                    yield return new WaitForSeconds(1f); //this is just for the skip
                    continue;
                }
                leftMaterial.SetFloat("_CurrentScroll", leftReading);
                rightMaterial.SetFloat("_CurrentScroll", rightReading);

            }

            // When Helpers.AlmostEquals treats minUrgencyTime as zero, the loop runs every frame.
            // Otherwise it waits the updateUrgancyTime set by FindSmilers.
            if (Helpers.AlmostEquals(minUrgencyTime, 0))
            {
                yield return null;
            }
            else
            {
                yield return new WaitForSeconds(updateUrgancyTime);
            }
        }
    }
    #endregion
}
