/*
 * Links a powerup kind to its prefab, sprite, executor object and color.
 */
using System;
using UnityEngine;

[Serializable]
public struct PowerupEntry
{
    public PowerupType type;


    public GameObject powerUpPrefab;
    public Sprite powerupSprite;
    public GameObject powerupExecutor;

    /// <summary>
    /// The color picker hides alpha and allows HDR intensity.
    /// </summary>
    [ColorUsage(false, true)]
    public Color powerupColor;
}
