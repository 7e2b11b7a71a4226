/*
 * Draws a minimap of networked players and holds two small listeners for settings and game events.
 * MapController polls for players every five seconds and pairs each with a UI point, reusing
 * pooled points. A scan coroutine samples each player's position and state at a fixed interval,
 * shifting the previous sample into the last-values table. Update then moves each point between
 * those two samples every frame and sets its visibility from the smiler tags.
 * CameraPropsController mirrors the occlusion-culling setting onto its camera, and
 * EventPushInformer keeps one persistent instance that resets the console height on resolution
 * changes and returns the host to the Lobby scene after a game.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MapController : MonoBehaviour
{
    [Header("Comps")]
    public GameObject MapUI;

    public Transform Map;
    public GameObject pointPrefab;

    [Header("Map Detection")] [SerializeField]
    private bool overrideDetectionConstraint;

    [SerializeField] private float LastTimeSnapShot;
    private bool IsActive;
    [Header("Mapping")] [SerializeField] float mapRadius = 400;
    [SerializeField] float worldRadius = 100;
    [SerializeField] float playerDetectionSpeed = 3;
    [SerializeField] float playerMaxSpeed = 8;
    [SerializeField] float TimeBetweenMapUpdates = 0.2f;

    [Header("Runtime")] [SerializeField] Dictionary<GameObject, PlayerObjectManager> pointsToPlayers = new ();
    [SerializeField] private Dictionary<PlayerObjectManager,(Vector3,float)> playerLastValues = new ();
    [SerializeField] private Dictionary<PlayerObjectManager,(Vector3,float)> playerTargetValues = new ();
    [SerializeField] Queue<GameObject> unusedPointsPool= new ();

    public bool showKeys;
    public bool showAllPlayers;

    public static MapController Instance;

    private void Awake()
    {
        // The search also finds this component, so a count above one means another controller
        // already exists; the newcomer destroys itself and the first one stays as Instance.
        if (FindObjectsByType<MapController>(FindObjectsSortMode.None).Length > 1)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this);
        ActivateSystem(false);
    }

    public void ActivateSystem(bool ShouldActivate)
    {
        // Returning early keeps a second activation from starting duplicate coroutines;
        // deactivation has no such guard and always stops coroutines and clears points.
        if (ShouldActivate && IsActive) return;
        Map.gameObject.SetActive(ShouldActivate);
        if (ShouldActivate)
        {
            StartCoroutine(UpdatePlayerList());
            StartCoroutine(ScanTask());
            IsActive = true;
        }
        else
        {
            // StopAllCoroutines ends both polling loops, so no coroutine touches the dictionary
            // while its points are destroyed.
            StopAllCoroutines();
            //Clean up the points
            foreach (KeyValuePair<GameObject, PlayerObjectManager> pointsToPlayer in pointsToPlayers)
            {
                Destroy(pointsToPlayer.Key);
            }
            pointsToPlayers.Clear();
            IsActive = false;
        }
    }

    /// <summary>
    /// Runs until stopped, rescanning every five seconds, so a new player can wait up to that long
    /// to get a point.
    /// </summary>
    private IEnumerator UpdatePlayerList()
    {
        while (true)
        {
            PlayerObjectManager[] players = FindObjectsOfType<PlayerObjectManager>();
            // Points are collected first and removed afterwards, because removing from a
            // dictionary while enumerating it throws.
            List<GameObject> nulls = new();
            foreach (KeyValuePair<GameObject, PlayerObjectManager> keyPair in pointsToPlayers)
            {
                // A destroyed player compares equal to null under Unity's equality, which is how
                // departed players are found.
                if (keyPair.Value == null) nulls.Add(keyPair.Key);
            }

            //remove the nulls
            nulls.ForEach(item =>
            {
                pointsToPlayers.Remove(item);
                unusedPointsPool.Enqueue(item);
            });

            //Add the new added players 
            foreach (PlayerObjectManager playerObjectManager in players)
            {
                // ContainsValue is a linear search over all points, run once per player.
                if (!pointsToPlayers.ContainsValue(playerObjectManager))
                {
                    //Reuse only if there are left over
                    if (unusedPointsPool.Count > 0)
                    {
                        GameObject point = unusedPointsPool.Dequeue();
                        pointsToPlayers.Add(point, playerObjectManager);
                    }
                    else
                    {
                        GameObject newPoint = Instantiate(pointPrefab, Map);
                        pointsToPlayers.Add(newPoint, playerObjectManager);
                    }
                }
            }

            yield return new WaitForSeconds(5);
        }
    }

    private IEnumerator ScanTask()
    {
        // Pooled points are parked at the bottom-left corner of the map and shown in the default
        // blue.
        Vector2 defaultPosition = new Vector2(-mapRadius, -mapRadius);
        Color defaultColor = Color.blue;
        while (true)
        {
            //Hide the non-used points
            foreach (GameObject item in  unusedPointsPool)
            {
                item.transform.localPosition = defaultPosition;
                item.GetComponent<Image>().color =defaultColor;
            }
            
            //Clean up the player Lists
            Helpers.DestroyNullKeys(playerLastValues);
            Helpers.DestroyNullKeys(playerTargetValues);
            
            //Do the usefull work
            foreach (KeyValuePair<GameObject, PlayerObjectManager> pair in pointsToPlayers)
            {
                PlayerObjectManager playerObjectManager = pair.Value;
                GameObject point = pair.Key;
                //if one of them is destroyed
                if (playerObjectManager == null)
                {
                    continue;
                }

                Vector3 mapPoint = playerObjectManager.transform.position;
                float Speed = playerObjectManager.GetComponent<PlayerNetworkStateManager>().Speed.Value;
                // Speeds at or below the detection speed give 0; with the defaults 3 and 8, a
                // speed of 5.5 gives 0.5, and anything from 8 upward gives 1.
                float speedMagnitude = Speed > playerDetectionSpeed
                    ? Mathf.InverseLerp(playerDetectionSpeed, playerMaxSpeed, Speed)
                    : 0;
                Color setColor;
                if (pair.Value == null || playerObjectManager.GetComponent<PlayerNetworkStateManager>().IsDead.Value
                    || playerObjectManager.GetComponent<PlayerNetworkStateManager>().IsSpectator)
                {
                    speedMagnitude = 1;
                    setColor = defaultColor;
                    // In Update this position becomes MapToPoint's corner (-mapRadius,
                    // -mapRadius), which the negation there turns into (mapRadius, mapRadius).
                    mapPoint = -new Vector3(worldRadius, worldRadius, worldRadius);
                }
                else if (playerObjectManager.IsOwner)
                {
                    speedMagnitude = 1;
                    setColor = Color.red;
                }
                else if (playerObjectManager.GetComponent<PlayerNetworkStateManager>().IsSmiler)
                {
                    speedMagnitude = 1;
                    setColor = Color.white;
                }
                else
                {
                    setColor = Color.green;
                }

                // Alpha is copied from the current image, because visibility is decided per frame
                // in Update and must not be overwritten here.
                setColor.a = point.GetComponent<Image>().color.a;
                point.GetComponent<Image>().color = setColor;
                
                // The old target moves to last before the new target is written, so a player has a
                // last value only from its second scan on, and Update skips it until then.
                if (playerTargetValues.ContainsKey(playerObjectManager))
                    playerLastValues[playerObjectManager] = playerTargetValues[playerObjectManager];
                playerTargetValues[playerObjectManager] = (mapPoint, speedMagnitude);
            }

            // Update measures its interpolation from this moment.
            LastTimeSnapShot = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(TimeBetweenMapUpdates);
        }
    }

    void Update()
    {
        foreach (KeyValuePair<GameObject, PlayerObjectManager> pair in pointsToPlayers)
        {
            //if there is no player or enough data don't do anything
            if (pair.Value == null || !playerLastValues.ContainsKey(pair.Value)) continue;

            //Get Updata Data
            (Vector3, float) lastValues = playerLastValues[pair.Value];
            (Vector3, float) targetValues = playerTargetValues[pair.Value];
            // All points share one snapshot time, so they move in step.
            float delta = Time.realtimeSinceStartup - LastTimeSnapShot;

            //OverrideLocation, special cases
            bool HasMyLocalCharacterSmilerTag = NetworkManager.Singleton.LocalClient.PlayerObject
                .GetComponent<PlayerNetworkStateManager>().IsSmiler;
            bool HasTargetCharacterSmilerTag = pair.Value.GetComponent<PlayerNetworkStateManager>().IsSmiler;

            // The point stays hidden (alpha 0) unless showAllPlayers is set or the local and
            // target players share the same smiler tag.
            var alphaValue = 0f;
            //Ensure Visibility
            if (showAllPlayers)
            {
                alphaValue = 1;
            }
            else if (HasTargetCharacterSmilerTag & HasMyLocalCharacterSmilerTag)
            {
                alphaValue = 1;
            }
            else if (!HasTargetCharacterSmilerTag && !HasMyLocalCharacterSmilerTag)
            {
                alphaValue = 1;
            }


            var color = pair.Key.GetComponent<Image>().color;
            color.a = alphaValue;
            // This local named speedMagnitude holds the interpolated world position; only Item1 of
            // each sample is used. Lerp clamps t, so with a 0.2 s interval, 0.1 s after a scan the
            // point is halfway and past 0.2 s it rests on the target.
            var speedMagnitude = Vector3.Lerp(lastValues.Item1, targetValues.Item1, delta / TimeBetweenMapUpdates);
            pair.Key.GetComponent<Image>().color = color;
            // MapToPoint's result is negated before use, which mirrors both map axes.
            pair.Key.transform.localPosition = -MapToPoint(speedMagnitude);
        }
    }

    /// <summary>
    /// Maps world X and Z, each clamped to ±worldRadius, onto ±mapRadius; with the defaults 100 and
    /// 400, x = 50 gives 0.75 and then 200. Height (Y) is ignored.
    /// </summary>
    Vector2 MapToPoint(Vector3 point)
    {
        float X = point.x;
        float Y = point.z;


        float valueX = Mathf.InverseLerp(-worldRadius, worldRadius, X);
        float valueY = Mathf.InverseLerp(-worldRadius, worldRadius, Y);


        float newX = Mathf.Lerp(-mapRadius, mapRadius, valueX);
        float newY = Mathf.Lerp(-mapRadius, mapRadius, valueY);

        return new Vector2(newX, newY);
    }
}

public class CameraPropsController : MonoBehaviour
{
    /// <summary>
    /// Without a Camera component nothing is read or subscribed.
    /// </summary>
    private void Start()
    {
        var camera = GetComponent<Camera>();
        if (camera != null)
        {
            if (GenericGameSettings.Instance != null)
            {
                // The current setting is applied once here; later changes arrive through the
                // listener.
                camera.useOcclusionCulling = GenericGameSettings.Instance.CamOcclusionActivated;
                GenericGameSettings.Instance.CamOcclusionActivatedValueChanged.AddListener(
                    PlayerCullingStateChanaged);
            }
            else
                Debug.LogWarning("No Generic Gamesettings");
        }
    }

    /// <summary>
    /// Only the new value is used; the old one is ignored.
    /// </summary>
    public void PlayerCullingStateChanaged(bool old, bool newVal)
    {
        GetComponent<Camera>().useOcclusionCulling = newVal;
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the settings event from calling into a destroyed camera.
        if (GenericGameSettings.Instance != null)
            GenericGameSettings.Instance.CamOcclusionActivatedValueChanged.RemoveListener(PlayerCullingStateChanaged);
    }
}

public class EventPushInformer : MonoBehaviour
{
    public static EventPushInformer instance;
    void Awake()
    {
        // A newer informer replaces the existing one, whose GameObject is destroyed with it, so a
        // clean-up it was still waiting on is stopped.
        if (instance != null )
        {
            Destroy(instance.gameObject);
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    private void Start()
    {
        // SharedEvents.instance must already exist by Start.
        SharedEvents.instance.UpdateResolution.AddListener(ResolutionChange);
    }

    void OnDestroy()
    {
        if (SharedEvents.instance != null)
            SharedEvents.instance.UpdateResolution.RemoveListener(ResolutionChange);
    }

    public void ResolutionChange(int width, int height, bool fullscreen)
    {
        // Resolution values are unused; any change resets the console's destination height to
        // zero.
        ConsoleWindowSizeController.instance.SetDestinationHeight(Vector2.zero);
    }

    ///<summary>Performs necessary clean up whenhost switches out of the game session</summary>
    public void PostGameCleanup()
    {
        InGameUIController.Instance.DisablePostGame();
        StartCoroutine(EnsureOutOfLobby());
    }

    ///<summary>Ensures the host is loaded into the lobby after 5s</summary>
    private IEnumerator EnsureOutOfLobby()
    {
        // The five-second wait gives a scene change already underway time to finish; the Lobby is
        // loaded only if the active scene still has another name.
        yield return new WaitForSeconds(5);
        if(SceneManager.GetActiveScene().name!= "Lobby")
        {
            SceneManager.LoadScene("Lobby");
        }
    }
}
