/*
 * Exposes in-game admin commands as methods on one persistent component. Each command checks the
 * local Netcode role, forwards the action to ServerGameManager or NetworkManager, and reports the
 * outcome. Every command writes a user-facing message to an out parameter, shows it through
 * ErrorLoggingSystem when showMessgeOnScreen is true, and returns whether the action was carried
 * out. Most commands start from a refusal message and false, and overwrite both only when running
 * as server; the start and quit commands check host and client state instead.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UserCommandCenter : MonoBehaviour
{
    #region Initialization

    public static UserCommandCenter instance;

    private void Awake()
    {
        // A newer copy wins here: the old component is destroyed and replaced, so instance always
        // points at the latest one to wake.
        if (instance != null) Destroy(instance);

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    #endregion

    #region Game Commands

    public bool QuitGame(out string failMessage, bool showMessgeOnScreen)
    {
        var quitted = true;

        // A host cannot quit this way; it gets false and a message pointing to ending the game,
        // and no cleanup is done.
        if (NetworkManager.Singleton.IsHost)
        {
            failMessage = "Your are a host. End the game instead.";
            quitted = false;
        }
        else
        {
            failMessage = "Quitting...";

            // Game cleanup runs first; then the network session is shut down and the
            // NetworkManager object destroyed before the Lobby scene is loaded with Unity's own,
            // non-networked scene manager.
            EventPushInformer.instance.PostGameCleanup();

            NetworkManager.Singleton.Shutdown();

            Destroy(NetworkManager.Singleton.gameObject);

            SceneManager.LoadScene("Lobby");
        }

        // The message is shown in either branch, so a refused host also sees it when
        // showMessgeOnScreen is true.
        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(failMessage, 4);

        return quitted;
    }

    public bool StartGameManual(out string res, bool showMessgeOnScreen)
    {
        res = null;
        var started = true;

        // The three checks run in sequence and each may overwrite res, so the last failing one
        // sets the message: a client that is not connected first gets "can't do this as a client",
        // then "not in a game to start", and returns false.
        if (!NetworkManager.Singleton.IsHost)
        {
            res = "You can't do this as a client.";
            started = false;
        }

        // For a host, the start only happens while the hasGameStarted network variable is still
        // false; a second call reports that the game was already started.
        if (NetworkManager.Singleton.IsHost)
        {
            if (!ServerGameManager.Instance.hasGameStarted.Value)
            {
                ServerGameManager.Instance.ManualStartGame();
                res = "Game starting...";
            }
            else
            {
                res = "The game was already started.";
                started = false;
            }
        }

        if (!NetworkManager.Singleton.IsConnectedClient)
        {
            res = "Your are not in a game to start.";
            started = false;
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return started;
    }

    public bool StartGameNormal(out string res, bool showMessgeOnScreen)
    {
        res = null;
        var started = true;

        // Same flow as StartGameManual; only the ServerGameManager start method differs.
        if (!NetworkManager.Singleton.IsHost)
        {
            res = "You can't do this as a client.";
            started = false;
        }

        if (NetworkManager.Singleton.IsHost)
        {
            if (!ServerGameManager.Instance.hasGameStarted.Value)
            {
                ServerGameManager.Instance.AutomaticGameStart();
                res = "Game starting...";
            }
            else
            {
                res = "The game was already started.";
                started = false;
            }
        }

        if (!NetworkManager.Singleton.IsConnectedClient)
        {
            res = "Your are not in a game to start.";
            started = false;
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return started;
    }

    public bool RespawnDeadPlayers(out string res, bool showMessgeOnScreen)
    {
        var respawned = false;
        res = "You can't perform this operation.";

        // This and every following command is gated on IsServer rather than IsHost, so a server
        // without a local player passes as well.
        if (NetworkManager.Singleton.IsServer)
        {
            ServerGameManager.Instance.RespawnDeadPlayers();
            respawned = true;
            res = "Respawning dead players...";
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return respawned;
    }

    public bool SetInvincibility(bool state, out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var changed = false;

        if (NetworkManager.Singleton.IsServer)
        {
            ServerGameManager.Instance.SetInvinciblity(state);
            changed = true;
            res = "Setting player invincibility " + (state ? "on" : "off");
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return changed;
    }

    public bool RelocateKeys(out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            ServerGameManager.Instance.RelocateKeys();
            res = "Relocating Keys to the middle room.";
            relocated = true;
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool ForceEndGame(out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            ServerGameManager.Instance.EndGame(4);
            res = "Ending the game...";
            relocated = true;
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool SpawnEscapePoints(out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            ServerGameManager.Instance.SpawnEscapePoints();
            res = "Spawning Escape Points";
            relocated = true;
        }
        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool ChangeWorld(out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            // Netcode's scene manager loads MapDesignMap in Single mode on the server, replacing
            // the current scene, and carries the change to connected clients.
            NetworkManager.Singleton.SceneManager.LoadScene("MapDesignMap", LoadSceneMode.Single);
            res = "Changing world to game world.";
            relocated = true;
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool ChangeToLobby(out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            // Same as ChangeWorld, but targets the NetworkLobby scene.
            NetworkManager.Singleton.SceneManager.LoadScene("NetworkLobby", LoadSceneMode.Single);
            res = "Changing world to minimal lobby.";
            relocated = true;
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool RandomTeleport(out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            ServerGameManager.Instance.TeleportToMainRoom();
            res = "Teleporting players randomly...";
            relocated = true;
        }
        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool SpawnPowerUps(int amount, bool randomized, out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            // Here res is overwritten by ServerGameManager's own out message, so the shown text
            // comes from there; the method still returns true whatever that message says.
            ServerGameManager.Instance.SpawnPowerUps(amount, randomized, out res);
            relocated = true;
        }

        if (showMessgeOnScreen) ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool SpawnKeys(out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            ServerGameManager.Instance.SpawnKeys();
            res = "Spawning Keys...";
            relocated = true;
        }

        if (showMessgeOnScreen)
            ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public bool SetMinimapVisibility(bool? player, bool? smiler, out string res, bool showMessgeOnScreen)
    {
        res = "You can't do this operation.";
        var relocated = false;

        if (NetworkManager.Singleton.IsServer)
        {
            // A null argument leaves that minimap setting untouched; only non-null values are sent
            // to ServerGameManager.
            if (player != null)
                ServerGameManager.Instance.SetMapStatePlayer((bool)player);

            if (smiler != null)
                ServerGameManager.Instance.SetMapStateSmiler((bool)smiler);

            // Example: player true and smiler null gives "Setting new minimap visibility -
            // Smilers: -, Players: ON".
            res =
                "Setting new minimap visibility" +
                " - Smilers: " + GetOnOrOff(smiler) +
                ", Players: " + GetOnOrOff(player);

            relocated = true;
        }

        if (showMessgeOnScreen)
            ErrorLoggingSystem.Instance.AppendErrorMessage(res, 4);

        return relocated;
    }

    public string GetOnOrOff(bool? state)
    {
        // Maps a nullable flag to text for the minimap message: null gives "-", true gives "ON"
        // and false gives "OFF".
        if (state == null) return "-";
        else return (bool)state ? "ON" : "OFF";
    }

    #endregion
}
