/*
 * Places powerup pickups at free spawn points on the server. Awake publishes the static instance
 * and collects the children of parentOfSpawnLocations as spawn points. SpawnNewPowerUps takes free
 * points, either shuffled or in child order, and draws every type up front from a PowerupsList
 * selector. At each point it instantiates and spawns a networked parent, records the point as used
 * and registers a collision callback that frees it again. AutomaticPowerupSpawn repeats such waves
 * using the burst settings held by ServerGameManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class PowerupGameManager : NetworkBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened manager is the one others reach.
    /// </summary>
    public static PowerupGameManager instance = null;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject powerupParentPrefab;

    [SerializeField]
    private PowerupsList powerupList;

    [Header("SpawnLocations")]
    [SerializeField]
    private Transform parentOfSpawnLocations;

    [SerializeField]
    private Transform[] listOfSpawns;

    [Header("Object Pools")]
    [SerializeField]
    private Dictionary<Transform, PowerupBehaviour> usedLocations;

    [SerializeField]
    private List<GameObject> powerUpParentFreePool;

    [SerializeField]
    private float spawnEvery = 30;

    /// <summary>
    /// Overwritten from ServerGameManager before each wave, so the initial 20 is replaced before it
    /// is used.
    /// </summary>
    private int amountToSpawn = 20;

    public GameObject AquireCorrespondingPrefab(PowerupType type)
    {
        // Returns the prefab of the last entry with this type; LINQ Last throws if no entry
        // matches.
        return powerupList.GetMapping(type);
    }

    public void SpawnPowerupsConstatly()
    {
        StartCoroutine(AutomaticPowerupSpawn());
    }

    private IEnumerator AutomaticPowerupSpawn()
    {
        // Runs until the component stops; every spawnEvery seconds it tries to spawn
        // amountToSpawn. Both are taken from the host's burst settings before each wave.
        while (true) {
            spawnEvery = ServerGameManager.Instance.powerupSpawnBurstEvery;
            amountToSpawn = ServerGameManager.Instance.powerupSpawnBurstAmount;
            // The wait comes before the spawn, so the first wave appears spawnEvery seconds after
            // the coroutine starts. Settings changed during a wait take effect from the following
            // wave.
            yield return new WaitForSeconds(spawnEvery);
            SpawnNewPowerUps(amountToSpawn);
        }
    }

    private void Awake()
    {
        instance = this;
        usedLocations = new();
        // populate
        int childCount = parentOfSpawnLocations.childCount;

        listOfSpawns = new Transform[childCount];

        // Child order fixes the order used by AquireAvailableSpawnLocationsNormalOrder.
        for (int i = 0; i < childCount; i++) {
            listOfSpawns[i] = parentOfSpawnLocations.GetChild(i);
        }
    }

    public int SpawnNewPowerUps(int count, bool randomize = true)
    {
        // The result never holds more than count points and is empty when every point is used or
        // count is 0 or less.
        var availableLocations = RequestSpawnNewPowerups(count, randomize);

        if (availableLocations.Count == 0) {
            return 0;
        }

        //generate powertypes ahead of time
        var types = new PowerupEntry[availableLocations.Count];
        // The seed is drawn from the global Unity random state, so each wave draws its own type
        // sequence and the state goes on from there.
        var powerupSelector = powerupList.GetSelectorInstance(UnityEngine.Random.Range(int.MinValue, int.MaxValue));

        for (int i = 0; i < types.Length; i++) {
            // All types are drawn before any object is instantiated, so the draw sequence depends
            // only on the seed and the count.
            types[i] = powerupSelector.GetNext();
        }

        for (int i = 0; i < availableLocations.Count; i++) {
            var parent = Instantiate(powerupParentPrefab, availableLocations[i].position, Quaternion.identity);
            var netParent = parent.GetComponent<NetworkObject>();
            netParent.Spawn();
            var behaviour = parent.GetComponent<PowerupBehaviour>();

            // A per-iteration copy is needed because a for loop shares one i across iterations; a
            // lambda reading availableLocations[i] would see the final i when it runs.
            var locationTemp = availableLocations[i];

            
            behaviour.Server_AttachCollisionAction(() => { usedLocations.Remove(locationTemp); });
            
            // Dictionary.Add throws on a duplicate key; the points come from the free set, so none
            // is already present.
            usedLocations.Add(availableLocations[i], behaviour);
            // Sent after Spawn so the RPC goes out on an already spawned network object.
            behaviour.SpawnNewPowerupRpc(types[i].type);
        }

        return availableLocations.Count;
    }

    public List<Transform> RequestSpawnNewPowerups(int countToSpawn, bool randomize = true)
    {
        if (!randomize) {
            return AquireAvailableSpawnLocationsNormalOrder(countToSpawn);
        }

        // All spawn points minus the used keys leaves the free ones.
        var copy = new HashSet<Transform>(listOfSpawns);
        copy.ExceptWith(usedLocations.Keys);

        var actual = copy;
        // Example: 20 requested with 7 free gives 7; a negative request gives 0.
        int clampAmount = Mathf.Clamp(countToSpawn, 0, actual.Count);

        var rand = new System.Random();

        // Shuffles by assigning each point a random key, then keeps the first clampAmount.
        return actual.OrderBy(_ => rand.Next()).Take(clampAmount).ToList();
    }

    public List<Transform> AquireAvailableSpawnLocationsNormalOrder(int numToSpawn)
    {
        List<Transform> validOnes = new List<Transform>();
        foreach (var spawn in listOfSpawns) {
            if (usedLocations.ContainsKey(spawn) == false) {
                validOnes.Add(spawn);

                // The check only matches a positive count, because the list already holds one
                // point when it first runs; for 0 or less, every free point is returned.
                if (numToSpawn == validOnes.Count) {
                    break;
                }
            }
        }
        return validOnes;
    }
}
