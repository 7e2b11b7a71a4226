/*
 * Supplies the default settings for hosting and joining through a scene-wide instance. Both
 * methods build a new struct on each call from serialized fields and fixed values, so callers can
 * change the result freely.
 */
using UnityEngine;

/// <summary>
/// The default host and join settings, the same values the host form falls back to.
/// </summary>
public class DefaultValueHolder : MonoBehaviour
{
    public static DefaultValueHolder instance;

    [SerializeField] private string defaultHostName = "Host";
    [SerializeField] private string defaultClientName = "Test Client";
    [SerializeField] private ushort defaultPort = 7777;
    [SerializeField] private int defaultMaxPlayers = 20;
    [SerializeField] private int defaultGameLengthInSeconds = 600;

    private void Awake()
    {
        instance = this;
    }

    public GameSettings DefaultGameSettings()
    {
        // Reads CharacterAppearance.instance, so that object must exist and have run its Awake
        // before this is called, or the access throws.
        return new GameSettings
        {
            hostPlayerName = defaultHostName,
            hostCharacterIndex = 0,
            hasLook = false,
            hostApperance = CharacterAppearance.instance.GetDefaultColoring(),
            allowPlayerCustomizations = true,
            initialBlackout = false,
            approveJoin = false,
            enableMap = true,
            port = defaultPort,
            maxPlayers = defaultMaxPlayers,
            gameLengthInSeconds = defaultGameLengthInSeconds,
            allowInGameJoin = true,
            allowPowerUps = true,
        };
    }

    public ClientConnectSettings DefaultClientJoinSettings()
    {
        // The server address comes from GenericGameSettings, which returns the stored default or
        // the loopback address, so its Instance must already be set.
        return new ClientConnectSettings
        {
            serverIP = GenericGameSettings.Instance.DefaultServerIP,
            name = defaultClientName,
            port = defaultPort,
            hostCharacterIndex = 0,
        };
    }
}
