/*
 * Keeps one settings holder across scene loads; a later copy destroys its GameObject, so the first
 * stays as Instance.
 */
using UnityEngine;

public class PlayerSettings : MonoBehaviour
{
    public static PlayerSettings Instance;
    public void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(this);
            Instance = this;
        }
    }
    public float AimSensitivity = 10;
    public float SpectateSensitivity = 10;
}
