/*
 * Shows a player's name on a spectator UI entry.
 */
using TMPro;
using UnityEngine;

public class SpectatorUIButtons : MonoBehaviour
{
    [SerializeField] TMP_Text nameTXT;

    public void SetNewPlayerName(string name)
    {
        nameTXT.text = name;
    }
}
