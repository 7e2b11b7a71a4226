/*
 * Keeps the on-screen list of collected powerups for one player. InitUI binds the player's
 * controller, creates the list, registers the object with InGameUIController and keeps it across
 * scene loads; it must run before AppendNewPowerup. AppendNewPowerup clones the template with a
 * 1-based label, a sprite and a click handler. DeleteIndex removes an entry and renumbers the
 * rest. An entry's position in the list is the slot index passed to the controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PowerupUIManager : MonoBehaviour
{
    [Header("Required Props")]
    [SerializeField] private PowerupsList _powerupsList;
    [SerializeField] private PlayerPowerupController _playerPowerupController;

    [Header("Prefabs")]
    [SerializeField]
    private UIPowerUpEntry PowerUpEntryTemplate;

    [Header("Runtime")]
    List<UIPowerUpEntry> CollectedPowerupsUI;

    public void InitUI(PlayerPowerupController _playerPowerupController)
    {
        this._playerPowerupController = _playerPowerupController;
        CollectedPowerupsUI = new();
        InGameUIController.Instance.SetPowerupUI(gameObject);
        DontDestroyOnLoad(gameObject);
    }

    public void AppendNewPowerup(int index, PowerupType type, Func<bool> invokePowerup)
    {
        // The clone is placed beside the template under the same parent and is activated
        // explicitly below.
        var UIEntry = Instantiate(PowerUpEntryTemplate.gameObject, PowerUpEntryTemplate.transform.parent);
        UIEntry.GetComponent<UIPowerUpEntry>()
            .Initialize(index + 1, _powerupsList.GetSprite(type), () => InvokePowerup(UIEntry.GetComponent<UIPowerUpEntry>(), invokePowerup()));

        UIEntry.SetActive(true);

        CollectedPowerupsUI.Add(UIEntry.GetComponent<UIPowerUpEntry>());
    }

    public void DeleteIndex(int i)
    {
        Destroy(CollectedPowerupsUI[i].gameObject);
        CollectedPowerupsUI.RemoveAt(i);
        UpdatePowerupIndices();
    }

    public void InvokePowerup(UIPowerUpEntry entry, bool CanBeInvoked)
    {
        // IndexOf gives -1 for an entry no longer in the list.
        var index = CollectedPowerupsUI.IndexOf(entry);
        // remove unactivated
        _playerPowerupController.ConsumePowerupAt(index, false);
    }

    private void UpdatePowerupIndices()
    {
        for (int i = 0; i < CollectedPowerupsUI.Count; i++) {
            // Labels are 1-based: list position 0 shows 1.
            CollectedPowerupsUI[i].UpdateIndex(i + 1);
        }
    }

}
