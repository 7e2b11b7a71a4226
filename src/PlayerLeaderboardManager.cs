/*
 * Keeps a single leaderboard that redraws a pool of player rows each time the server stats
 * controller raises a status change. AttachUI subscribes before a game, and CleanUpPostGame hides
 * the rows, clears cached names and unsubscribes after it. Rows pass host clicks to Respawn, Kill
 * and Kick, which forward the client id to the server game manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerLeaderboardManager : MonoBehaviour
{
    public static PlayerLeaderboardManager instance;
    [SerializeField]
    private Sprite[] characterThumbnail;
    [SerializeField]
    private RectTransform container;
    [SerializeField]
    private PlayerLeaderboardEntry leadboardItemCopy;
    [SerializeField] 
    private List<PlayerLeaderboardEntry> poolOfUIElements;
    [SerializeField] 
    private Button closeButton;
    /// <summary>
    /// Maps client id to display name. Only names that were found are stored, so a missing name is
    /// looked up again on the next update.
    /// </summary>
    private Dictionary<ulong, string> nameCache = new Dictionary<ulong, string>();

    /// <summary>
    /// Keeps the pool, so rows created in an earlier game are reused.
    /// </summary>
    public void AttachUI()
    {
        poolOfUIElements ??= new List<PlayerLeaderboardEntry>();
        ServerPlayerStatsController.instance.playerStatusChange.AddListener(RecieveNewData);
    }

    public void AttachCloseButton(UnityAction closeButtonAction)
    {
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(closeButtonAction);
    }

    public void CleanUpPostGame()
    {
        foreach (PlayerLeaderboardEntry a in poolOfUIElements)
        {
            a.gameObject.SetActive(false);
        }
        // Client ids are reused by the next game's players, so their names are looked up anew.
        nameCache.Clear();
        
        // RemoveAllListeners drops every listener added in code, so AttachUI must be called again
        // before the next game's updates reach this leaderboard.
        ServerPlayerStatsController.instance.playerStatusChange.RemoveAllListeners();
    }

    private void Awake()
    {
        // The first instance to wake becomes the shared one, and any later copy destroys itself.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
    }

    
    public void RecieveNewData(PlayerStatusData[] data)
    {
        foreach (PlayerLeaderboardEntry a in poolOfUIElements)
        {
            a.gameObject.SetActive(false);
        }
        // This is negative when the pool already has enough rows, so nothing is spawned. For
        // example, 3 pooled rows and 5 players spawn 2, and a null array counts as 0 players.
        int spawnNeeded = (data == null ? 0 : data.Length) - poolOfUIElements.Count;
        for (int i = 0; i < spawnNeeded; ++i)
        {
            poolOfUIElements.Add(Instantiate(leadboardItemCopy, container));
        }
        
        if (data == null || data.Length == 0)
        {
            return;
        }

        int count = 0;
        foreach (PlayerStatusData a in data)
        {
            string name;
            if(nameCache.ContainsKey(a.clientId))
            {
                name = nameCache[a.clientId];
            }
            else
            {
                name = ServerPlayerStatsController.instance.ClientIdToNameAllCLients(a.clientId);
                if (name != null)
                {
                    nameCache.Add(a.clientId, name);
                }
                else
                { 
                    name = "Waiting for name load...";
                }
            }
            // Rows are filled in data order, and count stays below the pool size because the pool
            // was grown to data.Length. playerSelection must be a valid index into
            // characterThumbnail.
            poolOfUIElements[count].gameObject.SetActive(true);
            poolOfUIElements[count].Initalize(a.clientId, characterThumbnail[a.playerSelection], name, a.alive, Unity.Netcode.NetworkManager.Singleton.IsHost);
            ++count;
        }
    }

    public void Respawn(ulong clientID)
    {
        ServerGameManager.Instance.RespawnPlayer(clientID);
    }

    public void Kill(ulong clientID)
    {
        ServerGameManager.Instance.KillPlayer(clientID);
    }

    public void Kick(ulong clientID)
    {
        ServerGameManager.Instance.ClientKickPlayer(clientID);
    }
}
