/*
 * Picks a random subset of the serialized spawn transforms in Awake, then on the server places a
 * networked protection-zone prefab at each chosen point with a random size. After spawning, it
 * polls every 0.2 s whether all living, non-spectator players without a PlayerSmiler component
 * stand inside some zone, and ends the game with code 0 if so, or code 1 if there are no such
 * players. selectedEscapePoints from Awake feeds SpawnEscapePoints, which fills actualSpawnPoints
 * for the poll to read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public class EscapePointsManger : NetworkBehaviour
{
    #region ParameterDefinitions

    [Header("Spawn propeties")]
    [SerializeField] Vector2 numberOfPointsRange = new Vector2(5, 7);
    [SerializeField] Vector2 sizeOfPointsRange = new Vector2(6, 10);

    [Header("Comps")]
    [SerializeField] private GameObject protectionZonePrefab;
    [SerializeField] private Transform[] spawnPoints;


    [Header("Runtime")]
    [SerializeField] public List<Transform> selectedEscapePoints;
    [SerializeField] public List<SafeArea> actualSpawnPoints;
    [SerializeField] public bool AreEscapePointsSpawned = false;


    public static EscapePointsManger Instance;

    #endregion

    private void Awake()
    {
        Instance = this;
        selectedEscapePoints = SelectRandomPoints();
    }


    public List<Transform> SelectRandomPoints() //Fisher-Yates
    {
        // Random.Range on ints excludes its upper bound, so the +1 makes the range inclusive: (5,
        // 7) gives 5, 6 or 7.
        int n = Random.Range((int)numberOfPointsRange.x, (int)numberOfPointsRange.y + 1);
        // With only 4 spawn points, a roll of 6 becomes 4; the lower bound keeps at least one
        // point.
        n = Mathf.Clamp(n, 1, spawnPoints.Length);
        int takenCount = n;
        // Shuffles every entry of spawnPoints in place, so the serialized array order changes and
        // the last takenCount entries are a random choice.
        for (n = spawnPoints.Length; n > 0; n--)
        {
            int k = Random.Range(0, n);
            var value = spawnPoints[k];
            spawnPoints[k] = spawnPoints[n-1];
            spawnPoints[n-1] = value;
        }

        // Takes the tail of the shuffled array in array order: with 10 points and takenCount 6
        // this is indices 4 to 9.
        return spawnPoints.Reverse().Take(takenCount).Reverse().ToList();
    }

    public void SpawnEscapePoints()
    {
        if(IsServer)
        {
            AreEscapePointsSpawned = true;
            foreach (Transform point in selectedEscapePoints)
            {
                // Zones are parented under this manager, so their transforms follow it.
                GameObject safeArea = Instantiate(protectionZonePrefab, point.position, Quaternion.identity, transform);
                // Inclusive size roll as above, 6 to 10 with the defaults; set before Spawn so
                // clients receive the value at spawn.
                safeArea.GetComponent<SafeArea>().SetupValues(Random.Range((int)sizeOfPointsRange.x, (int)sizeOfPointsRange.y + 1));
                actualSpawnPoints.Add(safeArea.GetComponent<SafeArea>());
                safeArea.GetComponent<NetworkObject>().Spawn(true);
            }

            StartCoroutine(EndGameTest());
        }
    }

    public IEnumerator EndGameTest()
    {
        while (true)
        {
            // Assumes every connected client has a PlayerObject carrying
            // PlayerNetworkStateManager.
            List<PlayerNetworkStateManager> suspects = NetworkManager.Singleton.ConnectedClients.Select((playerClient) => {
                return playerClient.Value.PlayerObject.GetComponent<PlayerNetworkStateManager>();
            }).Where((playerState) => {
                return !playerState.GetComponent<PlayerSmiler>() && !playerState.IsDead.Value && !playerState.IsSpectator;
            }).ToList();

            int originalSuspectCount = suspects.Count;

            foreach (var areas in actualSpawnPoints)
            {
                foreach(var protectedPlayer in areas.protectedPlayers)
                {
                    // Remove drops one occurrence and does nothing for players who were never
                    // suspects.
                    suspects.Remove(protectedPlayer);
                }
            }

            // Code 0 means every suspect is inside a zone; code 1 means there were no suspects to
            // begin with. The loop keeps running after either call.
            if(suspects.Count == 0 && originalSuspectCount > 0)
            {
                ServerGameManager.Instance.EndGame(0);
                
            }
            else if(suspects.Count == 0)
            {
                ServerGameManager.Instance.EndGame(1);
                
            }

            

            yield return new WaitForSeconds(.2f);

        }
        
    }



}
