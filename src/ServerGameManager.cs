/*
 * Hosts or joins a Netcode session, admits or refuses connecting clients, spawns each admitted
 * client's character, and runs the round from start to end. Hosting copies a GameSettings into the
 * host fields, turns on connection approval through ApprovalCheck, starts the host and loads the
 * network lobby. Approval records each admitted client with ServerPlayerStatsController, and the
 * connect callback then spawns the prefab recorded for that client. An automatic start loads the
 * world scene and waits for worldLoaded, which SceneLoaded sets. It then places the players,
 * spawns keys and starts the timer. EndGame runs once per round, guarded by isEnding and
 * hasGameStarted, and EndSequence resets keys and invincibility before returning everyone to the
 * lobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the game together: hosts or joins, answers join requests, spawns the players, starts and
/// ends a round and carries the host's settings. Lives on the NetworkManager's object, so it is kept
/// across scenes with it.
/// </summary>
public class ServerGameManager : NetworkBehaviour
{
    /// <summary>
    /// Set by the first Awake. Any later copy destroys itself and never replaces this one.
    /// </summary>
    public static ServerGameManager Instance;

    /// <summary>
    /// Serialized by raw memory copy, so the struct must keep only plain value fields. The
    /// NetworkList needs Equals, which treats two keys as equal only when both the id and the type
    /// match.
    /// </summary>
    [Serializable]
    public struct KeyPair : INetworkSerializeByMemcpy, IEquatable<KeyPair>
    {
        public int keyID;
        public int KeyType;

        public bool Equals(KeyPair other) => keyID == other.keyID && KeyType == other.KeyType;
    }

    [Header("Prefabs")]
    [Tooltip("One player prefab per PlayerType index.")]
    [SerializeField] private GameObject[] playerPrefabs;

    [Header("Scenes")]
    [SerializeField] private string networkLobbyScene = "NetworkLobby";
    /// <summary>
    /// SceneLoaded compares the loaded scene's name with this text, so it must match the scene name
    /// exactly or the automatic start waits forever.
    /// </summary>
    [SerializeField] private string gameWorldScene = "MapDesignMap";

    [Header("Places")]
    [SerializeField] private Vector3 playerSpawnPosition = new Vector3(0, 3f, 0);
    [SerializeField] private Vector3 mainRoomPosition = new Vector3(0, 3f, 0);
    [SerializeField] private Vector3 middleRoomKeyPosition = new Vector3(0, 1f, 2f);
    /// <summary>
    /// RelocateKeys spreads keys along x: with 0.5, the third live key (index 2) lands at
    /// middleRoomKeyPosition plus (1, 0, 0).
    /// </summary>
    [SerializeField] private float relocatedKeySpacing = 0.5f;

    [Header("End of round")]
    [SerializeField] private float endAnimationTime = 5f;
    /// <summary>
    /// EndGame uses index 3 for any reason outside the array, so reason 7 or -1 shows "The round is
    /// over."; a timed-out round passes 2.
    /// </summary>
    [Tooltip("Indexed by the end reason: 0 survivors escaped, 1 no survivors left, 2 time ran out, 4 ended by the host.")]
    [SerializeField] private string[] endMessages =
    {
        "The Backroomers escaped!", "The Smilers got everyone!", "Time is up! The Smilers win.", "The round is over.", "The host ended the game."
    };

    [Header("Host settings")]
    public int maxPlayers = 20;
    public int gameLength = 600;
    public int keysToSpawn = -1;
    public bool joinApprovalRequired;
    public bool allowPowerUps = true;
    public int smilerMaxPowerupCount = 3;
    public int playersMaxPowerupCount = 3;
    public int powerupSpawnBurstAmount = 20;
    public int powerupSpawnBurstEvery = 30;
    [SerializeField] private bool allowInGameJoin = true;
    [SerializeField] private bool allowPlayerCustomizations = true;
    [SerializeField] private bool initialBlackout;

    [Header("Network state")]
    public NetworkVariable<bool> hasGameStarted = new NetworkVariable<bool>(false);
    /// <summary>
    /// True only while AutomaticStartSequence runs; both start methods refuse to begin another
    /// round meanwhile.
    /// </summary>
    public NetworkVariable<bool> isStarting = new NetworkVariable<bool>(false);
    public NetworkVariable<bool> playersInvincible = new NetworkVariable<bool>(true);
    public NetworkVariable<bool> smilerMinimapState = new NetworkVariable<bool>(true);
    public NetworkVariable<bool> playerMinimapState = new NetworkVariable<bool>(true);
    /// <summary>
    /// Total keys spawned this round. AddnewKey compares the found count against it.
    /// </summary>
    private NetworkVariable<int> totalKeys = new NetworkVariable<int>(0);
    private NetworkList<KeyPair> keysFound;

    [Header("Events")]
    public UnityEvent sceneLoad = new UnityEvent();
    public UnityEvent sceneUnload = new UnityEvent();
    public UnityEvent serverGameManagerSpawned = new UnityEvent();

    private readonly List<Transform> spawnedKeyObjects = new List<Transform>();
    /// <summary>
    /// Set during EndSequence so repeated EndGame calls during the end animation do nothing.
    /// </summary>
    private bool isEnding;
    /// <summary>
    /// Written by every completed scene load and read by the automatic start's wait.
    /// </summary>
    private bool worldLoaded;

    #region Life cycle

    private void Awake()
    {
        // Lives with the NetworkManager; a copy on a duplicate manager object removes itself.
        if (Instance != null)
        {
            // Destroys the whole duplicate object, not just this component, and skips the rest of
            // Awake so Instance and keysFound stay those of the first object.
            Destroy(gameObject);
            return;
        }
        Instance = this;
        keysFound = new NetworkList<KeyPair>();
    }

    private void Start()
    {
        // Hosting and connecting are driven by these shared events, which carry the settings or
        // connection data.
        SharedEvents.instance.OnHosting.AddListener(Host);
        SharedEvents.instance.OnConnecting.AddListener(Connect);
        NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
        // OnLoad reports a scene load starting. Only the local client's own load triggers the
        // local teardown, not loads on other clients.
        NetworkManager.Singleton.SceneManager.OnLoad += (clientId, sceneName, mode, operation) =>
        {
            if (clientId == NetworkManager.Singleton.LocalClientId) SceneUnloading();
        };
        // Fires once the load has completed or timed out for the clients, and passes the scene
        // name on to SceneLoaded.
        NetworkManager.Singleton.SceneManager.OnLoadEventCompleted += (sceneName, mode, completed, timedOut) => SceneLoaded(sceneName);
    }

    public override void OnNetworkSpawn()
    {
        serverGameManagerSpawned.Invoke();
    }

    #endregion

    #region Hosting and joining

    private void Host(GameSettings settings)
    {
        maxPlayers = settings.maxPlayers;
        gameLength = settings.gameLengthInSeconds;
        joinApprovalRequired = settings.approveJoin;
        allowPowerUps = settings.allowPowerUps;
        allowInGameJoin = settings.allowInGameJoin;
        allowPlayerCustomizations = settings.allowPlayerCustomizations;
        initialBlackout = settings.initialBlackout;
        playerMinimapState.Value = settings.enableMap;

        NetworkManager manager = NetworkManager.Singleton;
        // IPAddress.Any makes the host listen on every local interface at the chosen port.
        manager.GetComponent<UnityTransport>().SetConnectionData(IPAddress.Any.ToString(), settings.port);
        manager.NetworkConfig.ConnectionApproval = true;
        manager.ConnectionApprovalCallback = ApprovalCheck;
        // The host's own connection also passes through ApprovalCheck with this payload. That is
        // how the host's name, character and look reach the player stats.
        manager.NetworkConfig.ConnectionData = ToPayload(new ClientConnectionData
        {
            playerName = settings.hostPlayerName,
            serverPort = settings.port,
            playerCharacterSelection = settings.hostCharacterIndex,
            playerLook = settings.hasLook ? settings.hostApperance : CharacterAppearance.instance.GetStoredApperance(),
        });

        // On failure the method stops before setting the game length or loading any scene.
        if (!manager.StartHost())
        {
            ErrorLoggingSystem.Instance.AppendErrorMessage("Could not start hosting.");
            return;
        }
        GetComponent<ServerTimeSynchronizer>().SetGameLength(gameLength);
        ErrorLoggingSystem.Instance.AppendErrorMessage("Hosting on port " + settings.port);
        // Network scene loading needs a running server, so this must follow a successful
        // StartHost.
        ChangeScene(networkLobbyScene);
    }

    private void Connect(ClientConnectionData connectionData)
    {
        NetworkManager manager = NetworkManager.Singleton;
        manager.GetComponent<UnityTransport>().SetConnectionData(connectionData.serverIP, connectionData.serverPort);
        manager.NetworkConfig.ConnectionData = ToPayload(connectionData);
        if (!manager.StartClient())
        {
            ErrorLoggingSystem.Instance.AppendErrorMessage("Could not start the client.");
        }
    }

    private void OnClientConnected(ulong clientId)
    {
        if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            SharedEvents.instance.wasConnectedEventRaised = true;
        }
        // Only the server spawns characters. This callback fires for the host's own client too, so
        // the host gets a character as well.
        if (NetworkManager.Singleton.IsServer)
        {
            SpawnPlayer(clientId);
        }
    }

    private void OnClientDisconnected(ulong clientId)
    {
        NetworkManager manager = NetworkManager.Singleton;
        // On a client, its own disconnect means the connection failed or was dropped.
        if (manager.IsServer || clientId != manager.LocalClientId) return;
        // A client that had joined leaves the game as quitting does.
        if (manager.IsConnectedClient)
        {
            ErrorLoggingSystem.Instance.AppendErrorMessage("Disconnected: " + manager.DisconnectReason, 5f);
            UserCommandCenter.instance.QuitGame(out _, false);
            return;
        }
        ErrorLoggingSystem.Instance.AppendErrorMessage("Connection failed: " + manager.DisconnectReason, 5f);
        // Shutting down lets a later Connect start a fresh client.
        manager.Shutdown();
    }

    private static byte[] ToPayload(ClientConnectionData data)
    {
        using FastBufferWriter writer = new FastBufferWriter(256, Allocator.Temp);
        writer.WriteNetworkSerializable(data);
        return writer.ToArray();
    }

    #endregion

    #region Approval and players

    private void ApprovalCheck(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
    {
        using FastBufferReader reader = new FastBufferReader(request.Payload, Allocator.Temp);
        reader.ReadNetworkSerializable(out ClientConnectionData data);

        // The host's own connection carries its settings and is always let in.
        if (request.ClientNetworkId == NetworkManager.ServerClientId)
        {
            Approve(request.ClientNetworkId, data, data.playerCharacterSelection, response);
            return;
        }
        // ConnectedClients includes the host, so with maxPlayers 20 a request arriving while 20
        // are connected is refused; at 19 it is admitted, making 20.
        if (NetworkManager.Singleton.ConnectedClients.Count >= maxPlayers)
        {
            Refuse(response, "The game is full.");
            return;
        }
        if (hasGameStarted.Value && !allowInGameJoin)
        {
            Refuse(response, "The game has already started.");
            return;
        }
        if (!joinApprovalRequired)
        {
            // An open lobby trusts the requested character only after checking that it indexes a
            // prefab; with approval on, the host's choice is used instead.
            if (data.playerCharacterSelection < 0 || data.playerCharacterSelection >= playerPrefabs.Length)
                Refuse(response, "Unknown character.");
            else
                Approve(request.ClientNetworkId, data, data.playerCharacterSelection, response);
            return;
        }

        // The host decides; the answer stays pending until it approves, rejects or the row times out.
        response.Pending = true;
        ulong clientId = request.ClientNetworkId;
        ClientConnectionData requestData = data;
        ApprovalUiHandler.instance.AppendNewRequest((int)clientId, ref requestData, (requestId, approved, characterIndex) =>
        {
            if (approved) Approve(clientId, requestData, characterIndex, response);
            else Refuse(response, "The host did not let you in.");
            response.Pending = false;
        });
    }

    private void Approve(ulong clientId, ClientConnectionData data, int characterIndex, NetworkManager.ConnectionApprovalResponse response)
    {
        // SpawnPlayer later reads this record through ClientIdToSelection, so the chosen character
        // must be stored here before the client connects.
        ServerPlayerStatsController.instance.AppendNewData(clientId, characterIndex, data.playerName, data.playerLook);
        response.Approved = true;
        // The automatic player object is turned off because SpawnPlayer spawns the per-character
        // prefab itself.
        response.CreatePlayerObject = false;
    }

    private static void Refuse(NetworkManager.ConnectionApprovalResponse response, string reason)
    {
        response.Approved = false;
        response.Reason = reason;
    }

    private void SpawnPlayer(ulong clientId)
    {
        int selection = ServerPlayerStatsController.instance.ClientIdToSelection(clientId);
        GameObject player = Instantiate(playerPrefabs[selection], playerSpawnPosition, Quaternion.identity);
        // Spawning as the player object makes it the client's PlayerObject, which Players and
        // PlayerOf look up.
        player.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId);
        ApplyLook(clientId, player.GetComponent<PlayerObjectManager>());
    }

    private void ApplyLook(ulong clientId, PlayerObjectManager player)
    {
        // With customizations off, every player gets the default colouring instead of their stored
        // look.
        player.ApplyNewColor(allowPlayerCustomizations
            ? ServerPlayerStatsController.instance.ClientIdToPlayerLook(clientId)
            : CharacterAppearance.instance.GetDefaultColoring());
    }

    public void HandleCustomizationChange(bool allowCustomization)
    {
        allowPlayerCustomizations = allowCustomization;
        // Reapplies the look to every spawned player, so toggling customization changes existing
        // characters at once.
        foreach (NetworkClient client in NetworkManager.Singleton.ConnectedClients.Values.Where(c => c.PlayerObject != null))
        {
            ApplyLook(client.ClientId, client.PlayerObject.GetComponent<PlayerObjectManager>());
        }
    }

    /// <summary>
    /// Clients still without a spawned character are skipped, so callers never see a null.
    /// </summary>
    private IEnumerable<PlayerObjectManager> Players() =>
        NetworkManager.Singleton.ConnectedClients.Values.Where(c => c.PlayerObject != null).Select(c => c.PlayerObject.GetComponent<PlayerObjectManager>());

    /// <summary>
    /// Returns null for an unknown client id or one without a character, and callers check for
    /// that.
    /// </summary>
    private PlayerObjectManager PlayerOf(ulong clientId) =>
        NetworkManager.Singleton.ConnectedClients.TryGetValue(clientId, out NetworkClient client) && client.PlayerObject != null
            ? client.PlayerObject.GetComponent<PlayerObjectManager>()
            : null;

    #endregion

    #region In-game UI

    public void AttachGameUI()
    {
        bool host = NetworkManager.Singleton.IsHost;
        InGameUIController.Instance.AttachUI(host);
        // Only the host gets the settings fields and their change listeners; every peer gets the
        // key bar and the timer.
        if (host)
        {
            InGameUIController.Instance.AttachChangeListenrs();
            InGameUIController.Instance.PopulateServerFields(CurrentSettings());
            InGameUIController.Instance.PopulatePowerupValues(smilerMaxPowerupCount, playersMaxPowerupCount, powerupSpawnBurstAmount, powerupSpawnBurstEvery);
        }
        KeyUIHandler.Instance.InitializeListeners(totalKeys.Value, keysFound.GetEnumerator());
        TimerManager.instance.PopulateFields(GetComponent<ServerTimeSynchronizer>().gameLength.Value);
        // A client joining mid-round does not receive the earlier GameStartedRpc, so this call
        // shows the started UI for it.
        if (hasGameStarted.Value) InGameUIController.Instance.HandleAnyGameStartedUI();
    }

    private GameSettings CurrentSettings()
    {
        return new GameSettings
        {
            allowPlayerCustomizations = allowPlayerCustomizations,
            initialBlackout = initialBlackout,
            approveJoin = joinApprovalRequired,
            enableMap = playerMinimapState.Value,
            maxPlayers = maxPlayers,
            gameLengthInSeconds = gameLength,
            allowInGameJoin = allowInGameJoin,
            allowPowerUps = allowPowerUps,
        };
    }

    public void AttachKeyChangedListerner(NetworkList<KeyPair>.OnListChangedDelegate listener)
    {
        keysFound.OnListChanged += listener;
    }

    public void AttachTotalKeysListerner(NetworkVariable<int>.OnValueChangedDelegate listener)
    {
        totalKeys.OnValueChanged += listener;
    }

    [Rpc(SendTo.Everyone)]
    private void GameStartedRpc()
    {
        InGameUIController.Instance.HandleAnyGameStartedUI();
    }

    #endregion

    #region Start and end of a round

    /// <summary>
    /// Starts the timer in the current scene without loading the world, teleporting or spawning
    /// keys.
    /// </summary>
    public void ManualStartGame()
    {
        if (hasGameStarted.Value || isStarting.Value) return;
        StartRound();
    }

    public void AutomaticGameStart()
    {
        if (hasGameStarted.Value || isStarting.Value) return;
        StartCoroutine(AutomaticStartSequence());
    }

    private IEnumerator AutomaticStartSequence()
    {
        isStarting.Value = true;
        // Cleared before loading, so a true value left from an earlier load cannot end the wait
        // early.
        worldLoaded = false;
        ChangeScene(gameWorldScene);
        // Continues only after SceneLoaded reports gameWorldScene itself. Loading any other scene
        // leaves the sequence waiting.
        yield return new WaitUntil(() => worldLoaded);
        TeleportToMainRoom();
        SpawnKeys();
        if (allowPowerUps && PowerupGameManager.instance)
        {
            PowerupGameManager.instance.SpawnPowerupsConstatly();
        }
        StartRound();
        isStarting.Value = false;
    }

    private void StartRound()
    {
        // When the synchronizer's timer runs out it calls EndGame(2), the "time ran out" message.
        GetComponent<ServerTimeSynchronizer>().ServerGameStart(gameLength, () => EndGame(2));
        SetInvinciblity(false);
        hasGameStarted.Value = true;
        GameStartedRpc();
    }

    /// <summary>
    /// Ends a running round once, whatever calls it how often: every screen shows the message for
    /// the reason, then everyone goes back to the network lobby.
    /// </summary>
    public void EndGame(int reason)
    {
        // Only the server ends rounds, and only a running round that is not already ending.
        if (!IsServer || !hasGameStarted.Value || isEnding) return;
        isEnding = true;
        string message = reason >= 0 && reason < endMessages.Length ? endMessages[reason] : endMessages[3];
        EndGameUIServerController.Instance.ServerShowEndGameScreen(message);
        StartCoroutine(EndSequence());
    }

    private IEnumerator EndSequence()
    {
        // Cleared at once, so approval and start checks see the round as over while the end screen
        // is still showing.
        hasGameStarted.Value = false;
        // Gives the end screen endAnimationTime seconds, 5 by default, before players are reset
        // and the scene changes.
        yield return new WaitForSeconds(endAnimationTime);
        RespawnDeadPlayers();
        SetInvinciblity(true);
        // The key bar treats every list event as a found key, so the list is only cleared while the
        // bar still has its slots; ResetKeyUIRpc then removes them.
        if (keysFound.Count > 0) keysFound.Clear();
        totalKeys.Value = 0;
        // Only the tracked transforms are forgotten, so a later RelocateKeys does not move stale
        // keys.
        spawnedKeyObjects.Clear();
        ResetKeyUIRpc();
        ChangeScene(networkLobbyScene);
        // Cleared after the lobby load is requested, so the next round can end normally.
        isEnding = false;
    }

    [Rpc(SendTo.Everyone)]
    private void ResetKeyUIRpc()
    {
        KeyUIHandler.Instance.ResetObject();
    }

    #endregion

    #region Scene changes

    private void ChangeScene(string sceneName)
    {
        // Single mode replaces every loaded scene. The load is issued through the network scene
        // manager so that the connected clients follow.
        NetworkManager.Singleton.SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }

    private void SceneUnloading()
    {
        sceneUnload.Invoke();
        // While the local client has no character, only the sceneUnload event is raised.
        PlayerObjectManager localPlayer = PlayerOf(NetworkManager.Singleton.LocalClientId);
        if (localPlayer == null) return;
        localPlayer.SceneUnload();
        InGameUIController.Instance.DisableUIInputAndHide();
    }

    private void SceneLoaded(string sceneName)
    {
        // Any scene other than the game world resets this to false.
        worldLoaded = sceneName == gameWorldScene;
        sceneLoad.Invoke();
        PlayerObjectManager localPlayer = PlayerOf(NetworkManager.Singleton.LocalClientId);
        if (localPlayer == null) return;
        localPlayer.SceneLoad();
        InGameUIController.Instance.GameLoaded();
    }

    #endregion

    #region Keys, powerups and escape points

    public void SpawnKeys()
    {
        if (!KeySpawnManager.keyManger)
        {
            Debug.LogWarning("There is no key spawner in this world.");
            return;
        }
        // The spawner receives the connected client count and keysToSpawn unchanged, and returns
        // both the key records and their transforms.
        List<KeyPair> keys = KeySpawnManager.keyManger.SpawnKeys(NetworkManager.Singleton.ConnectedClients.Count, keysToSpawn, out List<Transform> keyObjects);
        spawnedKeyObjects.AddRange(keyObjects);
        // Added to rather than replaced, so spawning keys twice in a round raises the total.
        totalKeys.Value += keys.Count;
    }

    public void AddnewKey(KeyPair key)
    {
        keysFound.Add(key);
        // With totalKeys 4, the fourth found key opens the escape points; SpawnEscapePoints skips
        // when they already exist, so extra finds are harmless.
        if (keysFound.Count >= totalKeys.Value)
        {
            SpawnEscapePoints();
        }
    }

    public void RelocateKeys()
    {
        int index = 0;
        // Destroyed keys fail Unity's null check and are skipped, so the index counts only live
        // keys and leaves no gaps.
        foreach (Transform key in spawnedKeyObjects.Where(k => k != null))
        {
            key.position = middleRoomKeyPosition + new Vector3(relocatedKeySpacing * index++, 0, 0);
        }
    }

    public void SpawnPowerUps(int amount, bool randomized, out string message)
    {
        if (!PowerupGameManager.instance)
        {
            message = "There is no powerup spawner in this world.";
            return;
        }
        int spawned = PowerupGameManager.instance.SpawnNewPowerUps(amount, randomized);
        // For example, asking for 5 randomized powerups when only 3 were placed gives "Spawned 3
        // of 5 powerups at random points."
        message = $"Spawned {spawned} of {amount} powerups" + (randomized ? " at random points." : " in order.");
    }

    public void SpawnEscapePoints()
    {
        if (!EscapePointsManger.Instance || EscapePointsManger.Instance.AreEscapePointsSpawned) return;
        EscapePointsManger.Instance.SpawnEscapePoints();
    }

    #endregion

    #region Player commands

    public void TeleportToMainRoom()
    {
        foreach (PlayerObjectManager player in Players())
        {
            player.ServerTeleportPlayerToRpc(mainRoomPosition);
        }
    }

    public void RespawnDeadPlayers()
    {
        foreach (PlayerObjectManager player in Players().Where(p => p.GetComponent<PlayerNetworkStateManager>().IsDead.Value))
        {
            player.ServerRespawnPlayer();
        }
    }

    public void RespawnPlayer(ulong clientId)
    {
        PlayerObjectManager player = PlayerOf(clientId);
        // Respawns only a player that exists and is dead; a missing or living player is left as
        // is.
        if (player && player.GetComponent<PlayerNetworkStateManager>().IsDead.Value) player.ServerRespawnPlayer();
    }

    public void KillPlayer(ulong clientId)
    {
        PlayerObjectManager player = PlayerOf(clientId);
        // Starts the kill sequence only for a living player, so killing twice does nothing.
        if (player && player.GetComponent<PlayerNetworkStateManager>().IsAlive) player.ServerPlayerKillSequence();
    }

    public void ClientKickPlayer(ulong clientId)
    {
        // The host cannot be kicked from its own game.
        if (clientId == NetworkManager.ServerClientId) return;
        NetworkManager.Singleton.DisconnectClient(clientId);
    }

    public void SetInvinciblity(bool invincible)
    {
        // The network value is updated first, then each current player is told, so later readers
        // and existing players agree.
        playersInvincible.Value = invincible;
        foreach (PlayerObjectManager player in Players())
        {
            player.GetComponent<PlayerNetworkStateManager>().SetIsInvincible(invincible);
        }
    }

    public void SetMapStatePlayer(bool active)
    {
        playerMinimapState.Value = active;
        // Players without a PlayerSmiler component count as non-Smilers here; the Smiler method
        // below selects the opposite set.
        foreach (PlayerObjectManager player in Players().Where(p => !p.GetComponent<PlayerSmiler>()))
        {
            player.ServerCommandActivateClientMap(active);
        }
    }

    public void SetMapStateSmiler(bool active)
    {
        smilerMinimapState.Value = active;
        foreach (PlayerObjectManager player in Players().Where(p => p.GetComponent<PlayerSmiler>()))
        {
            player.ServerCommandActivateClientMap(active);
        }
    }

    #endregion
}
