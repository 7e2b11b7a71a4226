/*
 * Server-side key placement. SpawnKeys asks DecideKeyCount how many bronze, silver and gold keys
 * to create, picks that many distinct random spawn points per tier, then instantiates and
 * network-spawns each key. Key IDs run in one sequence across tiers: all bronze first, then
 * silver, then gold, starting at 0. The returned KeyPair list and the transforms in the out list
 * follow that same order, and KeyUIHandler uses each ID as an index into its UI slots.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class KeySpawnManager : NetworkBehaviour
{
    [Header("Key spawns")]
    [SerializeField]
    private Transform[] bronzeSpawnPoints;
    [SerializeField]
    private Transform[] silverSpawnPoints;
    [SerializeField]
    private Transform[] goldSpawnPoints;

    [Header("Key prefabs")]
    [SerializeField]
    private GameObject bronzeKeyPrefab;
    [SerializeField]
    private GameObject silverKeyPrefab;
    [SerializeField]
    private GameObject goldKeyPrefab;

    [SerializeField]
    private List<GameObject> spawnedKeys;

    public static KeySpawnManager keyManger;

    private void Awake()
    {
        keyManger = this;
        spawnedKeys = new List<GameObject>();
    }

    /// <summary>
    /// Set noKeys to -1 to let the player count decide the total. Each key is spawned before its ID
    /// is assigned, and the out list holds the key transforms in ID order.
    /// </summary>
    public List<ServerGameManager.KeyPair> SpawnKeys(int playerCount, int noKeys, out List<Transform> actualKeyobjects)
    {

        List<Transform> actualKeyobjectsInner = new List<Transform>();

        int[] keyCountArray = DecideKeyCount(playerCount, noKeys);

        List<Transform> bronzeKeySpawns = SelectRandomSpawns(0, keyCountArray[0]);

        List<Transform> silverKeySpawns = SelectRandomSpawns(1, keyCountArray[1]);

        List<Transform> goldKeySpawns = SelectRandomSpawns(2, keyCountArray[2]);

        List<ServerGameManager.KeyPair> listOfKeyIDs = new List<ServerGameManager.KeyPair>();

        int currentKeyID = 0;

        bronzeKeySpawns.ForEach(trans => 
        {
            GameObject keyObj = Instantiate(bronzeKeyPrefab, trans.position, trans.rotation, this.transform);
            keyObj.GetComponent<NetworkObject>().Spawn(true);
            keyObj.GetComponent<NetworkedKey>().KeyID = currentKeyID;

            actualKeyobjectsInner.Add(keyObj.transform);

            spawnedKeys.Add(keyObj);

            listOfKeyIDs.Add(new ServerGameManager.KeyPair { keyID = currentKeyID , KeyType = (int)KeyType.bronze});
            currentKeyID++;
        });

        silverKeySpawns.ForEach(trans =>
        {
            GameObject keyObj = Instantiate(silverKeyPrefab, trans.position, trans.rotation, this.transform);
            keyObj.GetComponent<NetworkObject>().Spawn(true);
            keyObj.GetComponent<NetworkedKey>().KeyID = currentKeyID;
            actualKeyobjectsInner.Add(keyObj.transform);

            spawnedKeys.Add(keyObj);
            listOfKeyIDs.Add(new ServerGameManager.KeyPair { keyID = currentKeyID, KeyType = (int)KeyType.silver });
            currentKeyID++;
        });

        goldKeySpawns.ForEach(trans =>
        {
            GameObject keyObj = Instantiate(goldKeyPrefab, trans.position, trans.rotation, this.transform);
            keyObj.GetComponent<NetworkObject>().Spawn(true);
            keyObj.GetComponent<NetworkedKey>().KeyID = currentKeyID;
            actualKeyobjectsInner.Add(keyObj.transform);

            spawnedKeys.Add(keyObj);
            listOfKeyIDs.Add(new ServerGameManager.KeyPair { keyID = currentKeyID, KeyType = (int)KeyType.gold });
            currentKeyID++;
        });

        actualKeyobjects = actualKeyobjectsInner;

        return listOfKeyIDs;
    }

    /// <summary>
    /// Picks random points with retries, rejecting any point already chosen, so the result has no
    /// duplicates and its length equals amount. Any value other than silver or gold reads the
    /// bronze array.
    /// </summary>
    private List<Transform> SelectRandomSpawns(int keyType, int amount)
    {
        Transform[] spawnArray = bronzeSpawnPoints;

        if (keyType == (int)KeyType.silver)
            spawnArray = silverSpawnPoints;
        else if (keyType == (int)KeyType.gold)
            spawnArray = goldSpawnPoints;

        List<Transform> spawnsFound = new List<Transform>();

        int spawnCounter = 0;

        while (spawnCounter < amount) 
        {
            int random = Random.Range(0, spawnArray.Length);
            Transform findASpawn = spawnArray[random];
            if (!spawnsFound.Contains(findASpawn))
            {
                spawnsFound.Add(findASpawn);
                spawnCounter++;
            }
            else 
            {
                Debug.Log("Collison.");
            }
        }

        return spawnsFound;
    }

    /// <summary>
    /// Returns null when not running on the server. The total is taken from hostSelection, or from
    /// the player count when that is -1, and is clamped to 3–60. Every tier starts with one key.
    /// The remaining total is then handed out one key at a time to random tiers that are still
    /// below their spawn-point count. For example, with 5 players and -1 the total is 7, so 4 extra
    /// keys are spread over the tiers. If every tier fills up, the loop stops and the keys not yet
    /// handed out are dropped.
    /// </summary>
    public int[] DecideKeyCount(int players, int hostSelection)
    {
        if (!IsServer) { return null; }

        int amountToBeSpawned = hostSelection;

        if (hostSelection == -1)
        {
            if (players < 4)
            {
                amountToBeSpawned = 3;
            }
            else if (players < 8)
            {
                amountToBeSpawned = 7;
            }
            else if (players < 12)
            {
                amountToBeSpawned = 10;
            }
            else if (players < 16)
            {
                amountToBeSpawned = 16;
            }
            else
            {
                amountToBeSpawned = 20;
            }
        }

        amountToBeSpawned = System.Math.Clamp(amountToBeSpawned, 3, 60);

        amountToBeSpawned -= 3;

        int[] keysTally = new int[] { 1, 1, 1 };

        while (amountToBeSpawned > 0)
        {
            if (WasLimitReached(keysTally, 0) && WasLimitReached(keysTally, 1) && WasLimitReached(keysTally, 2))
                break;

            int random = Random.Range(0, 3);

            if (!WasLimitReached(keysTally, random))
            {
                keysTally[random]++;
                amountToBeSpawned--;
            }
        }
        return keysTally;
    }

    /// <summary>
    /// A tier counts as full once its tally equals its number of spawn points. An index outside 0–2
    /// counts as full.
    /// </summary>
    bool WasLimitReached(int[] keysTally, int random)
    {
        switch (random)
        {
            case 0:
                return (keysTally[random] >= bronzeSpawnPoints.Length);
            case 1:
                return (keysTally[random] >= silverSpawnPoints.Length);
            case 2:
                return (keysTally[random] >= goldSpawnPoints.Length);
        }
        return true;
    }
}
