/*
 * Reads the lobby forms and turns them into game settings for hosting or connection data for
 * joining, then passes the result to SharedEvents. Badly typed fields get defaults (port 7777, 20
 * players), and the value actually used is written back into the input so the form shows it. An
 * address that cannot be parsed is the only thing that stops a join, and it is reported through
 * ErrorLoggingSystem.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HostJoinController : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown playerPrefab;

    [SerializeField]
    private TMP_InputField maxPlayers;

    [SerializeField]
    private TMP_InputField playerName;

    [SerializeField]
    private UnityEngine.UI.Toggle enableMapToggle;

    [SerializeField]
    private UnityEngine.UI.Toggle approveJoin;

    [SerializeField]
    private TMP_Dropdown gameLength;

    [SerializeField]
    private Toggle initialBlackoutToggle;

    [SerializeField]
    private UnityEngine.UI.Toggle allowSpectatorsToggle;

    [SerializeField]
    private UnityEngine.UI.Toggle playerCustomToggle;

    [SerializeField]
    private TMP_InputField portNumber;

    [SerializeField]
    private UnityEngine.UI.Toggle allowInGameJoin;

    [SerializeField]
    private UnityEngine.UI.Toggle allowPowerUps;

    [SerializeField]
    private TMP_Dropdown clientPlayerPrefab;

    [SerializeField]
    private TMP_InputField clientPlayerName;

    [SerializeField]
    private TMP_InputField ipInput;

    [SerializeField]
    private TMP_InputField serverPort;


    /// <summary>
    /// The Host button: the host form becomes the game's settings.
    /// </summary>
    public void HostGame() => SharedEvents.instance.Hosting(GatherHostSettings());

    /// <summary>
    /// The Join button: the join form is sent as a connection request, or the bad address is shown.
    /// </summary>
    public void JoinGame()
    {
        // connectionData.Value is read only when error is null, which is the case where
        // GetConnectionData has set it.
        string error = GetConnectionData(out ClientConnectionData? connectionData);
        if (error != null) ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid address - " + error);
        else SharedEvents.instance.Connecting(connectionData.Value);
    }

    //Returns error message if data is incorrect.
    public string GetConnectionData(out ClientConnectionData? connectionData)
    {
        connectionData = null;

        //check IP address & server port:
        string ipParsed = Helpers.ParseIP(ipInput.text);
        // A null from Helpers.ParseIP marks the address as invalid; the text as typed goes into
        // the message.
        if (ipParsed is null)
        {
            return $"CLIENT: {ipInput.text}";
        }
        ushort tryServerPort;
        // TryParse fails on empty text, non-digits or anything above 65535, so "70000" becomes
        // 7777.
        if (!ushort.TryParse(serverPort.text, out tryServerPort))
        {
            tryServerPort = 7777;
        }

        serverPort.text = $"{tryServerPort}";

        connectionData = new ClientConnectionData()
        {
            playerCharacterSelection = clientPlayerPrefab.value,
            playerName = clientPlayerName.text,
            serverIP = ipParsed,
            serverPort = tryServerPort,
            playerLook = (CharacterAppearance.instance.GetStoredApperance())
        };

        return null;
    }

    public GameSettings GatherHostSettings()
    {
        ushort tryServerPort;
        if (!ushort.TryParse(portNumber.text, out tryServerPort))
        {
            tryServerPort = 7777;
        }

        this.portNumber.text = $"{tryServerPort}";

        int _maxPlayers;
        // Any integer the user types is kept as is; only non-numeric text becomes 20.
        if (!int.TryParse(maxPlayers.text, out _maxPlayers))
        {
            _maxPlayers = 20;
        }

        maxPlayers.text = _maxPlayers.ToString();
        GameSettings settings = new GameSettings()
        {
            hostPlayerName = playerName.text,
            allowPlayerCustomizations = playerCustomToggle.isOn,

            initialBlackout = initialBlackoutToggle.isOn,
            approveJoin = approveJoin.isOn,
            enableMap = enableMapToggle.isOn,
            port = tryServerPort,

            hostCharacterIndex = playerPrefab.value,

            maxPlayers = _maxPlayers,
            gameLengthInSeconds = GetGameLengthInSeconds(),
            allowInGameJoin = allowInGameJoin.isOn,
            allowPowerUps = allowPowerUps.isOn,
        };

        return settings;
    }
    public int GetGameLengthInSeconds()
    {

        // Maps the dropdown index to minutes: index 2 gives 10 * 60 = 600 seconds.
        switch (gameLength.value)
        {

            case 0:     //3 minutes
                return 3 * 60;
            case 1:     //5 minutes
                return 5 * 60;
            case 2:     //10 minutes
                return 10 * 60;
            case 3:     //15 minutes
                return 15 * 60;
            case 4:     //20 minutes
                return 20 * 60;
            case 5:     //60 minutes
                return 60 * 60;



        }



        // Any other index falls back to 600 seconds, the same as the 10-minute option.
        return 600;
    }



}
