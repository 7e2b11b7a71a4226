using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The player's look: the one saved in PlayerPrefs, or the default colouring.
/// </summary>
public class CharacterAppearance : MonoBehaviour
{
    public static CharacterAppearance instance;

    [SerializeField] private ApperanceValues defaultColoring;
    [SerializeField] private string storedLookKey = "CharacterLook";

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The saved look, kept in the same byte layout the look travels in; the default when none was
    /// saved.
    /// </summary>
    public ApperanceValues GetStoredApperance()
    {
        string stored = PlayerPrefs.GetString(storedLookKey, "");
        if (stored == "") return GetDefaultColoring();
        using FastBufferReader reader = new FastBufferReader(Convert.FromBase64String(stored), Allocator.Temp);
        reader.ReadNetworkSerializable(out ApperanceValues look);
        return look;
    }

    public ApperanceValues GetDefaultColoring() => defaultColoring;
}
