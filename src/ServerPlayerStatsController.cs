/*
 * Keeps each client's name, character selection and appearance in a local dictionary filled by
 * AppendNewData, and on connect copies id, name and selection into a NetworkList so every peer can
 * look up names and count players per character. Every list change recomputes currentCounts on
 * each peer and raises PlayerCountsChanged. On the server, a coroutine broadcasts an alive and
 * selection snapshot of all connected clients every 0.5 s through an RPC that updates currentAlive
 * everywhere. AppendNewData must run before a client's connect callback, or that client's entry
 * gets default values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Unity.Netcode;
using Unity.Collections;

public class ServerPlayerStatsController : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake; a later instance overwrites it.
    /// </summary>
    public static ServerPlayerStatsController instance;
    [Serializable]
    private struct PlayerServerLeaderboardData
    {
        public string name;
        public int selection;
        public ApperanceValues apperance;
    }
    [SerializeField]
    private Dictionary<ulong, PlayerServerLeaderboardData> playersData = new Dictionary<ulong, PlayerServerLeaderboardData>();
    [SerializeField]
    public UnityEvent<int[]> PlayerCountsChanged;
    [SerializeField]
    public UnityEvent<PlayerStatusData[]> playerStatusChange;
    [SerializeField]
    private NetworkList<PlayerLeaderboardDataSynchronize> playersPersistantData;
    /// <summary>
    /// One slot per character selection index; an index outside 0 to 4 makes the recount throw
    /// IndexOutOfRangeException.
    /// </summary>
    public int[] currentCounts = new int[5];
    public PlayerStatusData[] currentAlive;

    public void Awake()
    {
        // Built in Awake so the list exists before OnNetworkSpawn subscribes to it.
        playersPersistantData = new();
        instance = this;
    }
    ///<Summary>
    ///Returns a PlayerName when given a clientID
    ///</Summary>
    public string ClientIdToNameAllCLients(ulong clientID)
    {
        // Linear scan logs every non-matching entry before the match and returns null if the id is
        // absent.
        foreach (PlayerLeaderboardDataSynchronize val in playersPersistantData)
        {
            if (val.clientId == clientID)
            {
                if (clientID == NetworkManager.Singleton.LocalClientId)
                    return "(You) " + val.name.ToString();
                return val.name.ToString();
            }
            Debug.Log(val.clientId.ToString() + " has a name of " + val.name.ToString());
        }
        return null;
    }
    public ApperanceValues ClientIdToPlayerLook(ulong clientId)
    {
        PlayerServerLeaderboardData outputValue;
        bool clientRetrieved = playersData.TryGetValue(clientId, out outputValue);
        if (clientRetrieved)
        {
            return outputValue.apperance;
        }
        else
        {
            // Clients without stored data, including every lookup on peers where the dictionary is
            // empty, get the default coloring.
            return CharacterAppearance.instance.GetDefaultColoring();
        }
    }
    public int ClientIdToSelection(ulong clientId)
    {
        // Throws KeyNotFoundException for an unknown id, unlike ClientIdToPlayerLook.
        return playersData[clientId].selection;
    }

    public void AppendNewData(ulong clientId, int playerSelectedType, string name, ApperanceValues apperance)
    {
        // Dictionary.Add throws ArgumentException if the id is already present.
        playersData.Add(clientId, new PlayerServerLeaderboardData
        {
            name = name,
            selection = playerSelectedType,
            apperance = apperance
        });
    }

    public override void OnNetworkSpawn()
    {
        // Every peer listens for list changes; only the server handles connect and disconnect and
        // writes the list.
        playersPersistantData.OnListChanged += OnLeaderboardListChange;
        if (NetworkManager.Singleton.IsServer)
        {
            NetworkManager.Singleton.OnClientConnectedCallback += ClientConnectedEvent;
            NetworkManager.Singleton.OnClientDisconnectCallback += ClientDisconnected;
            StartCoroutine(NewDeadAliveState());
        }
    }

    IEnumerator NewDeadAliveState()
    {
        while (true)
        {
            // Sized to the current client count and filled in the dictionary's enumeration order.
            PlayerStatusData[] packedData = new PlayerStatusData[NetworkManager.Singleton.ConnectedClients.Count];
            int i = 0;
            foreach (var client in NetworkManager.Singleton.ConnectedClients.Values)
            {
                var playerState = client.PlayerObject.GetComponent<PlayerNetworkStateManager>();
                packedData[i].alive = !playerState.IsDead.Value;
                packedData[i].playerSelection = playerState.playerSelectionIndex.Value;
                packedData[i].clientId = client.ClientId;
                i++;
            }
            // SendTo.Everyone includes the server itself, so currentAlive is also set there.
            UpdateAliveListRpc(packedData);
            yield return new WaitForSeconds(.5f);
        }
    }
    [Rpc(SendTo.Everyone)]
    public void UpdateAliveListRpc(PlayerStatusData[] playerStatusData)
    {
        currentAlive = playerStatusData;
        playerStatusChange.Invoke(playerStatusData);
    }

    public void OnLeaderboardListChange(NetworkListEvent<PlayerLeaderboardDataSynchronize> changeEvent)
    {
        // Ignores changeEvent and recounts the whole list, e.g. selections [2, 2, 0] give counts
        // [1, 0, 2, 0, 0].
        for (int i = 0; i < currentCounts.Length; i++)
        {
            currentCounts[i] = 0;
        }
        for (int i = 0; i < playersPersistantData.Count; i++)
        {
            PlayerLeaderboardDataSynchronize leaderboardData = playersPersistantData[i];
            currentCounts[leaderboardData.characterSelectionIndex]++;
        }
        PlayerCountsChanged.Invoke(currentCounts);
    }

    public void ClientConnectedEvent(ulong clientId)
    {
        PlayerServerLeaderboardData clientData;
        // If AppendNewData has not run for this client, clientData keeps default values: the entry
        // counts under selection 0 with an empty name.
        playersData.TryGetValue(clientId, out clientData);
        PlayerLeaderboardDataSynchronize playerData = new PlayerLeaderboardDataSynchronize
        {
            clientId = clientId,
            characterSelectionIndex = clientData.selection,
            name = new FixedString64Bytes(clientData.name ?? "")
        };
        playersPersistantData.Add(playerData);
    }
    public void ClientDisconnected(ulong clientId)
    {
        int index = -1;
        // Finds the first entry for this id; a client with no entry leaves the list untouched.
        for (int i = 0; i < playersPersistantData.Count; i++)
        {
            if (clientId == playersPersistantData[i].clientId)
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            playersPersistantData.RemoveAt(index);
        }
    }


    
    public override void OnNetworkDespawn()
    {
        playersPersistantData.OnListChanged -= OnLeaderboardListChange;
        if(NetworkManager.Singleton.IsServer)
        {
            // Stops the 0.5 s broadcast loop started in OnNetworkSpawn.
            StopAllCoroutines();
            NetworkManager.Singleton.OnClientConnectedCallback -= ClientConnectedEvent;
            NetworkManager.Singleton.OnClientDisconnectCallback -= ClientDisconnected;
        }
    }
}
