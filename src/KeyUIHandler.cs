/*
 * Builds the HUD row of key slots and shows which keys have been found. InitializeListeners
 * subscribes to ServerGameManager's key-total and found-key changes, creates one silhouette slot
 * per key, and fills in any keys already found. After that, network events add slots or set slot
 * sprites. Slots are indexed by key ID, which matches the order KeySpawnManager gives IDs out in.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class KeyUIHandler : MonoBehaviour
{
    [Header("Comps")]
    [SerializeField] private GameObject KeySiloutePrefab;
    [SerializeField] private Transform UIKeyHolder;
    [SerializeField] private List<GameObject> spawnedUISlots = new List<GameObject>();

    [Header("Images")]
    [SerializeField] private Sprite bronzeSprite;
    [SerializeField] private Sprite silverSprite;
    [SerializeField] private Sprite goldSprite;

    public static KeyUIHandler Instance;

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Destroys every slot and hides the holder; the next round rebuilds them through
    /// InitializeListeners.
    /// </summary>
    public void ResetObject()
    {
        spawnedUISlots.ForEach(gameObj => 
        {
            Destroy(gameObj);
        });

        UIKeyHolder.gameObject.SetActive(false);

        spawnedUISlots.Clear();
    }

    /// <summary>
    /// The listeners are attached even when totalKeys is 0, so slots can still appear later through
    /// NetworkKeyCountChange.
    /// </summary>
    public void InitializeListeners(int totalKeys, IEnumerator<ServerGameManager.KeyPair> keysFound)
    {
        ServerGameManager.Instance.AttachKeyChangedListerner(NetworkKeyListChange);
        ServerGameManager.Instance.AttachTotalKeysListerner(NetworkKeyCountChange);

        if (totalKeys > 0)
        {
            CreateKeyEntries(totalKeys);

            while (keysFound.MoveNext())
            {
                int keyType = keysFound.Current.KeyType;
                int keyID = keysFound.Current.keyID;
                UpdateKeyImage(keyID, keyType);
            }
        }
    }

    /// <summary>
    /// Adds only the increase. A drop or no change creates no slots, but the holder is still made
    /// visible.
    /// </summary>
    void NetworkKeyCountChange(int oldKeys, int newKeys)
    {
        int keyDifference = newKeys - oldKeys;

        CreateKeyEntries(keyDifference);
    }

    private void CreateKeyEntries(int amount)
    {
        for (; amount > 0; amount--)
        {
            GameObject gameObj = Instantiate(KeySiloutePrefab, UIKeyHolder);
            Debug.Log(gameObj);
            spawnedUISlots.Add(gameObj);
        }
        UIKeyHolder.gameObject.SetActive(true);
    }

    void NetworkKeyListChange(NetworkListEvent<ServerGameManager.KeyPair> listEvent)
    {
        UpdateKeyImage(listEvent.Value.keyID, listEvent.Value.KeyType);
    }

    /// <summary>
    /// Any type that is not silver or gold shows the bronze sprite. keyID must be less than the
    /// number of slots created so far.
    /// </summary>
    private void UpdateKeyImage(int keyID, int keyType)
    {
        Sprite keySprite = bronzeSprite;

        if(keyType == (int)KeyType.silver)
        {
            keySprite = silverSprite;
        }
        else if(keyType == (int)KeyType.gold)
        {
            keySprite = goldSprite;
        }

        spawnedUISlots[keyID].GetComponent<Image>().sprite = keySprite;
    }
}
