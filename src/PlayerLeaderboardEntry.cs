/*
 * Shows one player's leaderboard row and, for the host, buttons that send kill, respawn or kick
 * for that row's client id to the manager. Awake wires the buttons once, and Initalize refills the
 * row each time it is reused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerLeaderboardEntry : MonoBehaviour
{
    [SerializeField]
    private PlayerLeaderboardManager parent;
    [SerializeField]
    private Image img;
    [SerializeField]
    private TMP_Text nameTXT;
    [SerializeField]
    private Button respawnKillButton;
    [SerializeField]
    private Button KickButton;
    [SerializeField] 
    private Image DeadImage;
    
    public ulong clientID;
    public bool IsAlive;
    private bool IsHost;

    public void Awake()
    {
        // The handlers read clientID and IsAlive at click time, so re-initializing a pooled row
        // points them at the new player without rewiring.
        respawnKillButton.onClick.AddListener(() =>
        {
            if (IsAlive)
            {
                parent.Kill(clientID);
            }
            else
            {
                parent.Respawn(clientID);
            }
        });
        
        KickButton.onClick.AddListener(() =>
        {
            parent.Kick(clientID);
        });
    }
    public void Initalize(ulong clientID, Sprite thumnail, string name, bool IsAlive, bool IsHost)
    {
        this.clientID = clientID;
        this.IsAlive = IsAlive;
        DeadImage.gameObject.SetActive(!IsAlive);
        if (!IsHost)
        {
            respawnKillButton.gameObject.SetActive(false);
            KickButton.gameObject.SetActive(false);
        }

        // The label and the click action both follow IsAlive: an alive player shows KILL, and a
        // click calls Kill.
        respawnKillButton.GetComponentInChildren<TMP_Text>().text = IsAlive ? "KILL" : "RESPAWN";
        img.sprite = thumnail;
        nameTXT.text = name;
    }
}
