/*
 * Asset holding the powerup entries, with lookups by type and a random selector. Each lookup
 * filters by type and takes the last match, so a later duplicate entry overrides an earlier one,
 * and a missing type makes LINQ Last throw. The selector reseeds UnityEngine.Random on
 * construction, and each GetNext picks an entry uniformly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "PowerupsList", menuName = "ScriptableObjects/Powerups", order = 1)]
public class PowerupsList : ScriptableObject
{
    [SerializeField]
    private List<PowerupEntry> powerupEntries = new();

    public List<PowerupEntry> GetPowerupList()
    {
        // Returns the field itself, so callers edit the asset's own list.
        return powerupEntries;
    }

    public GameObject GetMapping(PowerupType type)
    {
        return powerupEntries.Where(entry => entry.type == type).Last().powerUpPrefab;
    }

    public Sprite GetSprite(PowerupType type)
    {
        return powerupEntries.Where(entry => entry.type == type).Last().powerupSprite;
    }

    public Color GetColor(PowerupType type)
    {
        return powerupEntries.Where(entry => entry.type == type).Last().powerupColor;
    }

    public GameObject GetPowerupExecutor(PowerupType type)
    {
        return powerupEntries.Where(entry => entry.type == type).Last().powerupExecutor;
    }

    public PowerupRandomSelector GetSelectorInstance(int seed)
    {
        return new PowerupRandomSelector(seed, this);
    }

    public class PowerupRandomSelector
    {
        private PowerupsList instance;

        internal PowerupRandomSelector(int seed, PowerupsList instance)
        {
            this.instance = instance;
            // Reseeds the shared global generator, so the same seed gives the same sequence and
            // later UnityEngine.Random users continue from this state.
            UnityEngine.Random.InitState(seed);
        }

        public PowerupEntry GetNext()
        {
            // The integer Range excludes its maximum, giving 0 to Count-1; an empty list makes the
            // indexing fail.
            int index = UnityEngine.Random.Range(0, instance.powerupEntries.Count);
            return instance.powerupEntries[index];
        }
    }
}
