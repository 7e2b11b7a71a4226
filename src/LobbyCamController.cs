using UnityEngine;

/// <summary>
/// The Lobby's camera, switched off once the local player has cameras of its own.
/// </summary>
public class LobbyCamController : MonoBehaviour
{
    public static LobbyCamController Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void ShutDown()
    {
        gameObject.SetActive(false);
    }
}
