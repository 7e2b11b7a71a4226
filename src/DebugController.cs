/*
 * Runs an in-game developer console. Awake builds each command from an id, description, usage
 * format and action, then collects them into commandList. OnEnable binds the toggle and enter
 * input actions, and on enter the typed text is echoed, matched against each command id and split
 * into string arguments for the matching command. Game-wide commands call UserCommandCenter and
 * print the message it returns through its out parameter. Settings commands write to
 * GenericGameSettings, and connect or host commands build connection data and raise SharedEvents.
 * All output accumulates in one TMP text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Unity.Netcode;

public class DebugController : MonoBehaviour
{
    /// <summary>
    /// Set by the first console to run Awake; any later console destroys itself, so commands always
    /// route through this one.
    /// </summary>
    public static DebugController instance;
    [Header("Components")]
    [SerializeField] private ConsoleInput _consoleInput;

    /// <summary>
    /// The number of generic arguments decides how many space-separated words HandleInput passes to
    /// the action; they are reassigned in Awake.
    /// </summary>
    public static DebugCommand<string, string> CONNECT_SERVER;
    public static DebugCommand<string, string, string> RES;
    public static DebugCommand<string> QUICK_CONNECT;
    public static DebugCommand<string> START_HOST;
    public static DebugCommand START_SERVER;
    public static DebugCommand TELEPORT_PLAYERS;
    public static DebugCommand<string, string> SPAWN_POWER_UPS;
    public static DebugCommand SPAWN_KEYS;
    public static DebugCommand HELP;
    public static DebugCommand CHANGE_WORLD_LOBBY;
    public static DebugCommand CHANGE_WORLD_GAME;
    public static DebugCommand RESPAWN_PLAYERS;
    public static DebugCommand QUIT_GAME;
    public static DebugCommand START;
    public static DebugCommand FORCE_END;
    public static DebugCommand RELOCATE_KEYS;
    public static DebugCommand CLEAR_PREFS;
    public static DebugCommand CLEAR;
    public static DebugCommand<string> SET_QUALITY;
    public static DebugCommand<string> SET_IP;
    public static DebugCommand<string> SET_SENS;
    public static DebugCommand<string> SET_POST;
    public static DebugCommand<string> SET_PHYS;
    public static DebugCommand<string> SET_DEBUG_AIM;
    public static DebugCommand<string> SET_INVINCIBLE;
    public static DebugCommand<string> SHOW_FPS;
    public static DebugCommand<string> SET_FPS_CAP;
    public static DebugCommand<string> SMILER_CLOSE;
    public static DebugCommand<string> SET_SHOW_PROTECTIVE_SHIELD;
    public static DebugCommand<string> SET_ENABLE_CAM_SHAKE;
    public static DebugCommand<string> SET_AUDIO;
    public static DebugCommand<string> SET_HIDE_TIMER;
    public static DebugCommand<string> ACTIVATE_OCCLUSION;
    public static DebugCommand<string> ACTIVATE_MINIMAP;
    public static DebugCommand SPAWN_END_POINTS;
    /// <summary>
    /// Its order is both the help listing order and the order in which matching commands run; a
    /// command left out of it can't be typed or listed.
    /// </summary>
    public List<DebugCommandBase> commandList;

    [Header("Console state")]
    [SerializeField] private string input;
    [SerializeField] private bool showConsole;

    [Header("UI Components")]
    [Tooltip("The outout log all the text will be displayed in.")]
    [SerializeField] private TMP_Text outputText;
    [Tooltip("The input filed the user enter commands in.")]
    [SerializeField] private TMP_InputField inputField;

    public void Awake()
    {
        // The duplicate returns before any command is built, so it never replaces the static
        // commands bound to the surviving console's output.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        //Create commands
        SPAWN_KEYS = new DebugCommand("spawnkeys", "SERVER COMMAND - Spawns key", "spawnkeys", () =>
        {
            // The out message is null when there is nothing to report, and every UserCommandCenter
            // call here passes the same false argument.
            UserCommandCenter.instance.SpawnKeys(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        SPAWN_POWER_UPS = new DebugCommand<string, string>("powerups", "SERVER COMMAND - Spawns random powerups across the map.", "powerups <amount> <f>", (amountStr, isFixed) =>
        {
            // The error text is the default; a successful parse replaces it with SpawnPowerUps'
            // own message. "powerups abc" prints "Amount provided abc is invalid.", and placement
            // is fixed only when the second word is exactly "f", so "powerups 5" spawns randomly.
            string msg = "Amount provided " + amountStr + " is invalid.";
            bool isRandom = isFixed != "f";
            if (int.TryParse(amountStr, out int amount)) UserCommandCenter.instance.SpawnPowerUps(amount, isRandom, out msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        TELEPORT_PLAYERS = new DebugCommand("rteleport", "SERVER COMMAND - Teleport players to random locations", "rteleport", () =>
        {
            UserCommandCenter.instance.RandomTeleport(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        SET_AUDIO = new DebugCommand<string>("audio", "Enables audio", "audio <0/1>", (shouldActivate) =>
        {
            // StartsWith('1') is the rule for every 0/1 command: "1" or "10" turn the setting on,
            // and "0", "yes" or an empty argument turn it off.
            bool activate = shouldActivate.StartsWith('1');
            GenericGameSettings.Instance.AudioOn = activate;
        });
        ACTIVATE_OCCLUSION = new DebugCommand<string>("occlude", "Enable camera occlusion", "occlude <0/1>", (shouldActivate) =>
        {
            bool activate = shouldActivate.StartsWith('1');
            GenericGameSettings.Instance.CamOcclusionActivated = activate;
        });
        SET_ENABLE_CAM_SHAKE = new DebugCommand<string>("enableshake", "Enables camera shake", "enableshake <0/1>", (shouldActivate) =>
        {
            bool activate = shouldActivate.StartsWith('1');
            GenericGameSettings.Instance.EnableCamShake = activate;
        });
        SMILER_CLOSE = new DebugCommand<string>("seffect", "Show/hide smiler close effect", "seffect <0/1>", (shouldActivate) =>
        {
            bool activate = shouldActivate.StartsWith('1');
            GenericGameSettings.Instance.ShowSmilerEffect = activate;
        });
        // A non-number or missing width or height is reported and nothing is applied.
        RES = new DebugCommand<string, string, string>("resolution", "Set Resolution", "resolution <width> <height> <fullscreen?0/1>", (width, height, screenMode) =>
        {

            // Any first character other than '1', or none, selects windowed mode.
            bool activate = screenMode.StartsWith('1');
            if (!int.TryParse(width, out int w) || !int.TryParse(height, out int h))
            {
                AppendToOutputLog(width + "x" + height + " is an invalid resolution.");
                return;
            }
            // The resolution is applied first, and then other listeners are told the new width,
            // height and fullscreen flag.
            Screen.SetResolution(w, h, activate ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
            SharedEvents.instance.UpdateResoluton(w, h, activate);
        });
        SHOW_FPS = new DebugCommand<string>("showfps", "Shows fps", "showfps <0/1>", (shouldActivate) =>
        {
            bool activate = shouldActivate.StartsWith('1');
            GenericGameSettings.Instance.ShowFPS = activate;
        });
        SET_FPS_CAP = new DebugCommand<string>("capfps", "Change the FPS cap", "capfps <-1/newFPSCap>", (fpscap) =>
        {
            // Any integer is accepted, including -1 from the usage text; no range is checked here.
            if (int.TryParse(fpscap, out int accFPS))
            {
                GenericGameSettings.Instance.FpsCap = accFPS;
            }
            else AppendToOutputLog(fpscap + " is an invalid FPS selection.");
        });
        CLEAR_PREFS = new DebugCommand("cprefs", "Clear game preferences or settings.", "cprefs", () =>
        {
            GenericGameSettings.Instance.ClearPrefs();
        });
        SET_QUALITY = new DebugCommand<string>("setqual", "Set game graphics quality.", "setqual", (val) =>
        {
            // Any integer is stored as given, with no range check.
            if (int.TryParse(val, out int accVal))
            {
                GenericGameSettings.Instance.QualityLevel = accVal;
            }
            else AppendToOutputLog(val + " is an invalid quality level.");
        });
        RELOCATE_KEYS = new DebugCommand("relocate", "SERVER COMMAND - Relocates the keys.", "relocate", () =>
        {
            UserCommandCenter.instance.RelocateKeys(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        FORCE_END = new DebugCommand("fend", "SERVER COMMAND - Ends the game.", "fend", () =>
        {
            UserCommandCenter.instance.ForceEndGame(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        SPAWN_END_POINTS = new DebugCommand("spawnend", "SERVER COMMAND - Spawn Escape points", "spawnend", () =>
        {
            UserCommandCenter.instance.SpawnEscapePoints(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        ACTIVATE_MINIMAP = new DebugCommand<string>("minimap", "SERVER COMMAND - Activate/Deactivate minimap on all players.", "minimap <0/1> OR minimap <00/01/10/11> use \"-\" if no change is required.", (shouldActivate) =>
        {
            // The bare command gives an empty argument, so "minimap" alone fails this length
            // check.
            if (shouldActivate.Length < 1 || shouldActivate.Length > 2)
            {
                AppendToOutputLog("Wrong argument length.");
                return;
            }
            string msg = null;
            if (shouldActivate.Length == 1)
            {
                // One character changes only the first setting: '1' turns it on, any other
                // character turns it off, and null leaves the second unchanged.
                bool activate = shouldActivate[0] == '1';
                UserCommandCenter.instance.SetMinimapVisibility(activate, null, out msg, false);
            }
            if (shouldActivate.Length == 2)
            {
                // With two characters, each is converted separately by
                // Helpers.SymbolToNullableBool and both go to the same call.
                UserCommandCenter.instance.SetMinimapVisibility(Helpers.SymbolToNullableBool(shouldActivate[0]), Helpers.SymbolToNullableBool(shouldActivate[1]), out msg, false);
            }
            if (msg != null) AppendToOutputLog(msg);
        });
        QUIT_GAME = new DebugCommand("quit", "Quit game if in game", "quit", () =>
        {
            UserCommandCenter.instance.QuitGame(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        SET_SHOW_PROTECTIVE_SHIELD = new DebugCommand<string>("setprot", "Show player shield effect? 0 means no", "setprot <0/1>", (yes) =>
        {
            GenericGameSettings.Instance.ShowProtectiveLayers = yes.StartsWith('1');
        });
        SET_INVINCIBLE = new DebugCommand<string>("setinv", "SERVER COMMAND - Make players invinsible? 0 means no", "setinv <0/1>", (yes) =>
        {
            UserCommandCenter.instance.SetInvincibility(yes.StartsWith('1'), out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        SET_DEBUG_AIM = new DebugCommand<string>("setdebugaim", "Show aim direction? 0 means no", "setdebugaim <0/1>", (yes) =>
        {
            GenericGameSettings.Instance.DebugAiming = yes.StartsWith('1');
        });
        // The value is clamped to 0..10 after parsing, so "25" becomes 10; a non-number is
        // reported.
        SET_PHYS = new DebugCommand<string>("setphys", "Sets the physics profile", "setphys <0-10>", (val) =>
        {
            if (int.TryParse(val, out int phys)) GenericGameSettings.Instance.PhysicsProfile = Math.Clamp(phys, 0, 10);
            else AppendToOutputLog(val + " is an invalid physics profile.");
        });
        SET_POST = new DebugCommand<string>("setpost", "Which post processing preset to use?", "setpost <0-3>", (yes) =>
        {
            // Unlike setphys, the preset number is not clamped, so any integer reaches the
            // setting.
            if (int.TryParse(yes, out int preset)) GenericGameSettings.Instance.UsePostProcessing = preset;
            else AppendToOutputLog(yes + " is an invalid post processing preset.");
        });
        SET_SENS = new DebugCommand<string>("setsens", "Sets the aiming sensitivity", "setsens <new senestivity>", (sens) =>
        {
            // float.TryParse follows the current culture, so the decimal separator the user must type
            // depends on the machine.
            if (float.TryParse(sens, out float sensitivity)) GenericGameSettings.Instance.Sensitivity = sensitivity;
            else AppendToOutputLog(sens + " is an invalid sensitivity.");
        });
        SET_IP = new DebugCommand<string>("setip", "Sets the IP used for joining/hosting a game", "setip <newip>", (ip) =>
        {
            // The text is stored as typed, without the Helpers.ParseIP check that cserver uses.
            GenericGameSettings.Instance.DefaultServerIP = ip;
        });
        RESPAWN_PLAYERS = new DebugCommand("respawn", "SERVER COMMAND - respawn all dead players", "respawn", () =>
        {
            UserCommandCenter.instance.RespawnDeadPlayers(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        QUICK_CONNECT = new DebugCommand<string>("qq", "Quickly connect to test server, uses the Default IP", "qq <0/1/2/3/4>", (selection) =>
        {
            // Refused while this machine is already a client, so a second connection can't be
            // started.
            if (NetworkManager.Singleton.IsClient || NetworkManager.Singleton.IsConnectedClient)
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Can't do this right now.");
                return;
            }
            int charSelection = 0;
            if (selection.Length > 0)
            {
                // Only the first character is read and clamped to 0..4: "qq 3" gives 3, "qq 12"
                // gives 1, "qq 9" or "qq a" gives 4, and "qq -" gives 0 because '-' sorts below
                // '0'.
                charSelection = selection[0] - '0';
                charSelection = Mathf.Clamp(charSelection, 0, 4);
            }
            string ip = GenericGameSettings.Instance.DefaultServerIP;
            ErrorLoggingSystem.Instance.AppendErrorMessage("Conntecting to: " + ip);
            // Default join settings are applied before the connecting event is raised, on the same
            // fixed port 7777 and placeholder name that cserver uses.
            DefaultValueHolder.instance.DefaultClientJoinSettings();
            SharedEvents.instance.Connecting(new ClientConnectionData
            {
                playerName = "Test Client",
                serverIP = ip,
                serverPort = 7777,
                playerLook = CharacterAppearance.instance.GetStoredApperance(),
                playerCharacterSelection = charSelection,

            });
        });
        CONNECT_SERVER = new DebugCommand<string, string>("cserver", "Connects to a server as a client", "cserver <ip> <0/1/2/3/4>", (ip, playerSelection) =>
        {
            if (NetworkManager.Singleton.IsClient || NetworkManager.Singleton.IsConnectedClient)
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Can't do this right now.");
                return;
            }
            // An IP rejected by ParseIP falls back to the stored default and leaves it unchanged,
            // while an accepted one becomes the new default, so a later "qq" reconnects to it.
            string parsedIP = Helpers.ParseIP(ip);
            if (parsedIP == null)
            {
                parsedIP = GenericGameSettings.Instance.DefaultServerIP;
                ErrorLoggingSystem.Instance.AppendErrorMessage("IP provided is invalid. Using: " + parsedIP);
            }
            else
            {
                GenericGameSettings.Instance.DefaultServerIP = parsedIP;
                ErrorLoggingSystem.Instance.AppendErrorMessage("Conntecting to: " + parsedIP);
            }
            int charSelection = 0;
            if (playerSelection.Length > 0)
            {
                charSelection = playerSelection[0] - '0';
                charSelection = Mathf.Clamp(charSelection, 0, 4);
            }
            DefaultValueHolder.instance.DefaultClientJoinSettings();
            SharedEvents.instance.Connecting(new ClientConnectionData
            {
                playerName = "Test Client",
                serverIP = parsedIP,
                serverPort = 7777,
                playerCharacterSelection = charSelection,
                playerLook = CharacterAppearance.instance.GetStoredApperance(),
            });
        });
        START_HOST = new DebugCommand<string>("shost", "Starts hosting on your machine", "shost <0/1/2/3/4>", (playerSelection) =>
        {
            if (NetworkManager.Singleton.IsClient || NetworkManager.Singleton.IsConnectedClient)
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Can't do this right now.");
                return;
            }
            int charSelection = 0;
            if (playerSelection.Length > 0)
            {
                charSelection = playerSelection[0] - '0';
                charSelection = Mathf.Clamp(charSelection, 0, 4);
            }
            // Host settings start from the defaults, and only the character index and the stored
            // look are overridden before hosting starts.
            GameSettings gs = DefaultValueHolder.instance.DefaultGameSettings();
            gs.hostCharacterIndex = charSelection;
            gs.hasLook = true;
            gs.hostApperance = CharacterAppearance.instance.GetStoredApperance();
            SharedEvents.instance.Hosting(gs);
        });
        START_SERVER = new DebugCommand("sserver", "Starts a server on your machine", "sserver", () =>
        {
            ErrorLoggingSystem.Instance.AppendErrorMessage("Unsupported yet.");
        });
        HELP = new DebugCommand("help", "shows all the available commands", "help", () =>
        {
            PrintHelp();
        });
        CHANGE_WORLD_GAME = new DebugCommand("cw", "SERVER COMMAND - Changes world to gameworld", "cw", () =>
        {
            UserCommandCenter.instance.ChangeWorld(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        CHANGE_WORLD_LOBBY = new DebugCommand("clobby", "SERVER COMMAND - Changes world to minimal lobby", "clobby", () =>
        {
            UserCommandCenter.instance.ChangeToLobby(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });
        START = new DebugCommand("start", "SERVER COMMAND - Starts the game", "start", () =>
        {
            UserCommandCenter.instance.StartGameManual(out string msg, false);
            if (msg != null) AppendToOutputLog(msg);
        });

        CLEAR = new DebugCommand("clear", "Clear console", "clear", () =>
        {
            // Wipes the whole log, including the earlier command echoes.
            outputText.text = "";
        });
        SET_HIDE_TIMER = new DebugCommand<string>("hidetimer", "Hide game timer? 0 means no", "hidetimer <0/1>", (yes) =>
        {
            GenericGameSettings.Instance.HideTimer = yes.StartsWith('1');
            // Echoes the stored value back, so the user sees the state that was actually applied.
            AppendToOutputLog(GenericGameSettings.Instance.HideTimer ? " Timer hidden." : "Timer visible.");
        });

        commandList = new List<DebugCommandBase>
        {
            QUICK_CONNECT,
            CONNECT_SERVER,
            START_HOST,
            START_SERVER,
            QUIT_GAME,
            HELP,
            SPAWN_KEYS,
            SPAWN_POWER_UPS,
            TELEPORT_PLAYERS,
            CHANGE_WORLD_GAME,
            CHANGE_WORLD_LOBBY,
            RESPAWN_PLAYERS,
            SET_INVINCIBLE,
            RELOCATE_KEYS,
            ACTIVATE_MINIMAP,
            START,
            FORCE_END,
            SPAWN_END_POINTS,
            CLEAR_PREFS,
            SET_IP,
            SET_AUDIO,
            SET_SENS,
            SET_POST,
            SET_PHYS,
            SHOW_FPS,
            SET_FPS_CAP,
            SET_QUALITY,
            SET_DEBUG_AIM,
            SMILER_CLOSE,
            RES,
            SET_SHOW_PROTECTIVE_SHIELD,
            SET_ENABLE_CAM_SHAKE,
            SET_HIDE_TIMER,
            ACTIVATE_OCCLUSION,
            CLEAR
        };

    }
    public void OnEnable()
    {
        // A fresh input object is created on each enable and bound before Enable, and OnDisable
        // turns it off again.
        _consoleInput = new ConsoleInput();
        _consoleInput.ConsoleCommands.ShowHideconsole.started += ctx => OnToggleDebug(); //This line binds console showing button to OnToggleDebug function.
        _consoleInput.ConsoleCommands.Enter.started += ctx => OnEnter(); //This line binds console entering button to OnEnter function.
        _consoleInput.Enable();
    }

    public void OnDisable()
    {
        if (_consoleInput != null) _consoleInput.Disable();
    }

    public void OnToggleDebug()
    {
        // Showing the console always frees the cursor. Hiding it locks the cursor again only when
        // the connected event has been raised and no options menu is open; otherwise the cursor
        // stays as it was.
        showConsole = !showConsole;
        ShowConsole(showConsole);
        if (showConsole)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else if (SharedEvents.instance != null && SharedEvents.instance.wasConnectedEventRaised && (OptionsHandler.instance == null || !OptionsHandler.instance.gameObject.activeSelf))
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    public void ShowConsole(bool newState)
    {
        // Only the children are toggled, so this object and its input bindings stay active and the
        // toggle key can reopen the console.
        foreach (Transform child in transform) child.gameObject.SetActive(newState);
    }

    public void OnEnter() //Handle user entering commands in debug menu
    {
        // Enter does nothing while the console is hidden, and the field is emptied only after the
        // command has run.
        if (showConsole)
        {
            input = inputField.text;
            Debug.Log("Command: " + input);
            HandleInput();
            inputField.text = "";
        }
    }

    private void PrintHelp()
    {
        StringBuilder sb = new StringBuilder();
        foreach (DebugCommandBase c in commandList)
        {
            // Id and description are left-aligned and padded to 12 and 50 characters so the
            // columns line up, and the rows already end in newlines, so no extra newline is added.
            sb.AppendLine(string.Format("{0,-12} - {1,-50} - {2}", c.commandId, c.commandDescription, c.commandFormat));
        }
        AppendToOutputLog(sb.ToString(), false);
    }

    private void HandleInput()
    {
        bool inputHandled = false;
        AppendToOutputLog("CMD: " + input);
        foreach (var c in commandList)
        {
            // The id is searched for anywhere in the lower-cased line, not just as the first word,
            // and every command whose id is found runs, in list order.
            if (input.ToLower().Contains(c.commandId))
            {
                inputHandled = true;
                if (c is DebugCommand command)
                {
                    command.Invoke();
                }
                else if (c is DebugCommand<string> commandStr)
                {
                    // Arguments come from the original, not lower-cased, input split on single
                    // spaces, and missing words become "". "resolution 1920 1080 1" yields "1920",
                    // "1080" and "1", while "setsens  2" has a double space and passes "".
                    string temp = input.Split(" ").Length > 1 ? input.Split(" ")[1] : "";
                    commandStr.Invoke(temp);
                }
                else if (c is DebugCommand<string, string> commandStrStr)
                {
                    string temp = input.Split(" ").Length > 1 ? input.Split(" ")[1] : "";
                    string temp1 = input.Split(" ").Length > 2 ? input.Split(" ")[2] : "";
                    commandStrStr.Invoke(temp, temp1);
                }
                else if (c is DebugCommand<string, string, string> commandStrStrStr)
                {
                    string temp = input.Split(" ").Length > 1 ? input.Split(" ")[1] : "";
                    string temp1 = input.Split(" ").Length > 2 ? input.Split(" ")[2] : "";
                    string temp2 = input.Split(" ").Length > 3 ? input.Split(" ")[3] : "";
                    commandStrStrStr.Invoke(temp, temp1, temp2);
                }
                // The console scrolls back after each command that runs, so its output comes into
                // view.
                ConsoleWindowSizeController.instance.ResetScroll();
            }
        }
        // Reported only when no command id appeared anywhere in the line.
        if (!inputHandled) AppendToOutputLog("Command " + input + " was not found.");
    }

    public void AppendToOutputLog(string newText, bool newLine = true)
    {
        // Text is appended, never replaced, so the log grows until "clear" empties it.
        outputText.text += newText;
        if (newLine) outputText.text += "\n";
    }
}
