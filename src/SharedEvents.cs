using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Scene-persistent hub of the events the menus and the console raise and the game flow listens to.
/// </summary>
public class SharedEvents : MonoBehaviour
{
    public static SharedEvents instance;

    public UnityEvent<GameSettings> OnHosting = new();
    public UnityEvent<ClientConnectionData> OnConnecting = new();
    public UnityEvent<int, int, bool> UpdateResolution = new();

    /// <summary>True once the local client has connected to a game.</summary>
    public bool wasConnectedEventRaised;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Hosting(GameSettings settings) => OnHosting.Invoke(settings);

    public void Connecting(ClientConnectionData connectionData) => OnConnecting.Invoke(connectionData);

    public void UpdateResoluton(int width, int height, bool fullscreen) => UpdateResolution.Invoke(width, height, fullscreen);
}
