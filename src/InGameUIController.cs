/*
 * A persistent singleton that owns the in-game panels (tab stats, server commands, approval list,
 * leaderboard, options, powerup and mobile overlays) and turns input actions into panel toggles.
 * AttachUI builds a fresh input asset and binds its actions once per game, guarded by
 * IsUIAttached. GameLoaded then enables input and shows the per-game overlays, and
 * DisableUIInputAndHide hides everything and relocks the cursor. DisablePostGame destroys the
 * per-game objects, asks the other managers to clean up and clears the attach flag so the next
 * AttachUI runs again. The toggle methods keep the cursor lock and the local player's aim lock in
 * step with whichever panel is open.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.InputSystem.InputAction;

public class InGameUIController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys itself in Awake, so this keeps
    /// pointing at the surviving controller.
    /// </summary>
    public static InGameUIController Instance;

    [SerializeField]
    private GameObject tabMenu;
    [SerializeField]
    private GameObject serverCommandsMenu;
    [SerializeField]
    private GameObject approvalUIContainer;
    [SerializeField]
    private GameObject LeaderboardUI;
    [SerializeField]
    private PlayerCountsController uiCountController;
    [SerializeField]
    private GameObject mobileInGameUIPrefab;
    [SerializeField]
    private GameObject timerCanvas;

    /// <summary>
    /// Fields below change per game: optionsMenu is destroyed and nulled after a game and found
    /// again in AttachUI, powerupUI arrives through SetPowerupUI, and mobileOutGameUIInstance is
    /// created by AttachUI on Android.
    /// </summary>
    [Header("Impersistant")]
    [SerializeField]
    private GameObject optionsMenu;
    [SerializeField]
    private GameObject powerupUI;
    [SerializeField]
    private GameObject mobileOutGameUIInstance;

    /// <summary>
    /// Null until the first AttachUI. OnEnable, OnDisable and DisablePostGame check for null, but
    /// GameLoaded and DisableUIInputAndHide use it directly, so they must come after AttachUI.
    /// </summary>
    private MapInput mapInput;

    /// <summary>
    /// Reassigned from NetworkManager right before every use, so a stale value from an earlier game
    /// is never read.
    /// </summary>
    private GameObject loaclNetworkPlayerGO;

    /// <summary>
    /// Set by AttachUI and cleared only by DisablePostGame, so repeated AttachUI calls within one
    /// game do not stack a second set of input handlers.
    /// </summary>
    private bool IsUIAttached;
    private void Awake()
    {
        // The duplicate returns before DontDestroyOnLoad, so only the kept instance is carried
        // across scene loads.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            Instance = this;
        }
        // Passing the component still marks its whole GameObject, so the serialized panels that
        // live under it survive scene changes too.
        DontDestroyOnLoad(this);
    }

    #region Pre Game UI

    /// <summary>
    /// Stores only the reference. GameLoaded later shows it, DisableUIInputAndHide hides it and
    /// DisablePostGame destroys it.
    /// </summary>
    public void SetPowerupUI(GameObject powerupUI)
    {
        this.powerupUI = powerupUI;
    }

    /// <summary>
    /// Passing true reparents the timer canvas under the tab menu so it only appears while the
    /// stats panel is held open. Passing false moves it back under this controller.
    /// </summary>
    public void HideTimer(bool hide)
    {
        if (hide)
        {
            // worldPositionStays is false, so the canvas takes its layout from the values set
            // next: centred anchors, zero offset and a 1920x1080 size.
            timerCanvas.transform.SetParent(tabMenu.transform, false);
            timerCanvas.transform.localScale = Vector3.one;
            timerCanvas.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
            timerCanvas.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
            timerCanvas.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            timerCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        }
        else
        {
            // This overload keeps the world position, and the anchor and size values set while it
            // was hidden are not reset here.
            timerCanvas.transform.SetParent(transform);
        }
    }

    public void HandleAnyGameStartedUI()
    {
        ServerCommandController.instance.GameStartUI();
    }

    #endregion

    /// <summary>
    /// Runs the teardown in order: destroy per-game objects, hide the persistent panels, let the
    /// other managers clean up, then release input and the attach flag.
    /// </summary>
    public void DisablePostGame()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Destroy(mobileOutGameUIInstance);
        }

        // Destroy is deferred to the end of the frame, so the field is nulled further down;
        // AttachUI or OptionsClose then finds a new options menu.
        Destroy(optionsMenu);

        if (powerupUI)
        {
            Destroy(powerupUI);
        }

        tabMenu.SetActive(false);
        serverCommandsMenu.SetActive(false);
        approvalUIContainer.SetActive(false);
        LeaderboardUI.SetActive(false);

        ServerCommandController.instance.PostGameCleanup();
        TimerManager.instance.PostGameCleanup();
        ApprovalUiHandler.instance.CleanUp();
        PlayerLeaderboardManager.instance.CleanUpPostGame();

        optionsMenu = null;

        // Checked because a game can end before AttachUI ever created the input asset.
        if (mapInput != null) { mapInput.Disable(); }

        // Without this reset the guard in AttachUI would skip all wiring for the next game.
        IsUIAttached = false;
    }

    /// <summary>
    /// Needs mapInput and optionsMenu to be set, so it is only usable between AttachUI and
    /// DisablePostGame.
    /// </summary>
    public void DisableUIInputAndHide()
    {
        mapInput.Disable();

        tabMenu.SetActive(false);
        serverCommandsMenu.SetActive(false);
        approvalUIContainer.SetActive(false);
        LeaderboardUI.SetActive(false);
        optionsMenu.SetActive(false);
        if (powerupUI)
        {
            powerupUI.SetActive(false);
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            mobileOutGameUIInstance.SetActive(false);
        }

        // Returns the cursor to gameplay mode, and UnlockAim lets the local player look around
        // again.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        loaclNetworkPlayerGO = NetworkManager.Singleton.LocalClient.PlayerObject.gameObject;
        loaclNetworkPlayerGO.GetComponent<LocalPlayerInput>().UnlockAim();
    }

    /// <summary>
    /// Enables the whole input asset, not only MapControls, then shows the overlays that
    /// DisableUIInputAndHide hid.
    /// </summary>
    public void GameLoaded()
    {
        mapInput.Enable();

        if (Application.platform == RuntimePlatform.Android)
        {
            mobileOutGameUIInstance.SetActive(true);
        }

        if (powerupUI)
        {
            powerupUI.SetActive(true);
        }
    }

    #region UI Attachment

    /// <summary>
    /// The host flag is captured by every toggle lambda below, so it decides for the whole game
    /// whether the server commands panel opens or only the leaderboard.
    /// </summary>
    public void AttachUI(bool host)
    {
        if(IsUIAttached)
        {
            return;
        }

        IsUIAttached = true;

        // A fresh MapInput is created on each attach, so handlers from the last game, whose input
        // DisablePostGame disabled, never fire twice. The last game's asset is destroyed.
        mapInput?.Dispose();
        mapInput = new MapInput();
        mapInput.MapControls.Enable();

        // Inactive objects are included because the options menu is normally hidden. Index 0
        // throws if no OptionsHandler exists in the loaded scenes.
        optionsMenu = FindObjectsByType<OptionsHandler>(FindObjectsInactive.Include, FindObjectsSortMode.None)[0].gameObject;
        // OptionsClose is handed over as the close callback, so the menu's own close button uses
        // the same toggle and cursor logic as the key.
        optionsMenu.GetComponent<OptionsHandler>().MakeOptionsForInGame(OptionsClose);

        uiCountController.Initiate();
        TimerManager.instance.AttachUI();
        PlayerLeaderboardManager.instance.AttachUI();
        // The leaderboard close button reuses the same toggle, so closing it also restores the
        // cursor and aim lock.
        PlayerLeaderboardManager.instance.AttachCloseButton(() =>
        {
            ServerCommandsOrLeaderboardShow(host);
        });

        // UI Showing
        mapInput.MapControls.Show_Hide_Game_Stats.started += c =>
        {
            // Hold-to-show: started opens the stats panel and canceled closes it when released. On
            // Android the cursor is also freed so the panel can take touches.
            tabMenu.SetActive(true);
            if (Application.platform == RuntimePlatform.Android)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.Confined;
            }
        };
        mapInput.MapControls.Show_Hide_Game_Stats.canceled += c =>
        {
            tabMenu.SetActive(false);
            if (Application.platform == RuntimePlatform.Android)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
        };

        // The options key only toggles, so it does nothing while the stats panel or leaderboard is
        // open.
        mapInput.MapControls.Show_Hide_Options.started += c => OptionsClose();

        mapInput.MapControls.Show_Hide_ServerCommands_Leaderboard.started += c =>
        {
            ServerCommandsOrLeaderboardShow(host);
        };

        // Clicking the approval UI opens the same host or client panel set as the key.
        GetComponentInChildren<ApprovalUiHandler>().AssignOnClickListener(() => ServerCommandsOrLeaderboardShow(host));

        // Needs the local player object to be spawned already, because its
        // PlayerNetworkStateManager sets up the mobile overlay.
        if (Application.platform == RuntimePlatform.Android)
        {
            loaclNetworkPlayerGO = NetworkManager.Singleton.LocalClient.PlayerObject.gameObject;

            mobileOutGameUIInstance = Instantiate(mobileInGameUIPrefab);
            mobileOutGameUIInstance.GetComponent<MobileUIController>().Initialize(
                NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<PlayerNetworkStateManager>().PlayerType);
            mobileOutGameUIInstance.GetComponent<MobileUIController>().AssignLocalPlayerNetworkState(
                NetworkManager.Singleton.LocalClient.PlayerObject.GetComponent<PlayerNetworkStateManager>());
        }
    }

    public void AttachChangeListenrs()
    {
        ServerCommandController hostUI = GetComponent<ServerCommandController>();

        // Each server toggle NetworkVariable mirrors its new value into the matching switch, so
        // the panel follows changes made from anywhere.
        ServerGameManager.Instance.playersInvincible.OnValueChanged += (bool old, bool newV) => { hostUI.ChangeStateToggleState(isInvincible: newV); };
        ServerGameManager.Instance.smilerMinimapState.OnValueChanged += (bool old, bool newV) => { hostUI.ChangeStateToggleState(smilerMap: newV); };
        ServerGameManager.Instance.playerMinimapState.OnValueChanged += (bool old, bool newV) => { hostUI.ChangeStateToggleState(playerMap: newV); };

        // Listeners to change the game options before the game starts.
        hostUI.PopulatePreGameListeners(newMaxPlayer =>
        {
            // Only counts above 1 are accepted: "1" or "abc" log an error and keep the old value,
            // while "8" sets 8.
            if (int.TryParse(newMaxPlayer, out int cleanInt) && cleanInt > 1)
            {
                ServerGameManager.Instance.maxPlayers = cleanInt;
                ErrorLoggingSystem.Instance.AppendErrorMessage($"Changed max player count to {cleanInt}", 5f);
            }
            else
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid max player entry: " + newMaxPlayer, 5f);
            }
        }, 

        newGameLength =>
        {
            if (int.TryParse(newGameLength, out int cleanInt) && cleanInt > 0)
            {
                // Entered in minutes and stored in seconds: "3" becomes 180, written to both
                // ServerGameManager and its ServerTimeSynchronizer.
                ServerGameManager.Instance.gameLength = cleanInt * 60;
                ServerGameManager.Instance.GetComponent<ServerTimeSynchronizer>().SetGameLength(cleanInt * 60);
                ErrorLoggingSystem.Instance.AppendErrorMessage($"Changed game duration to {cleanInt} minutes", 5f);
            }
            else
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid game length entry: " + newGameLength, 5f);
            }
        }, 

        customizationNew =>
        {
            ServerGameManager.Instance.HandleCustomizationChange(customizationNew);
        },

        approvalRequired =>
        {
            ServerGameManager.Instance.joinApprovalRequired = approvalRequired;
        },

        keysInGame =>
        {
            // Accepts 3 to 60 inclusive, so "2" and "61" are rejected.
            if (int.TryParse(keysInGame, out int cleanInt) && cleanInt > 2 && cleanInt <= 60)
            {
                ServerGameManager.Instance.keysToSpawn = cleanInt;
                ErrorLoggingSystem.Instance.AppendErrorMessage($"Changed the number of keys to spawn to: {cleanInt}", 5f);
            }
            else
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid number of keys: " + keysInGame, 5f);
            }
        },

        powerupActive =>
        {
            // A bool from a toggle, so it is stored without checks.
            ServerGameManager.Instance.allowPowerUps = powerupActive;
            ErrorLoggingSystem.Instance.AppendErrorMessage($"Powerups Spawn " + (powerupActive ? "activated" : "deactivated") + ".", 3f);
        },

        smilerPowerupSlots =>
        {
            // Accepts 0 to 10 inclusive; 0 leaves the Smiler with no powerup slots.
            if (int.TryParse(smilerPowerupSlots, out int cleanInt) && cleanInt >= 0 && cleanInt <= 10)
            {
                ServerGameManager.Instance.smilerMaxPowerupCount = cleanInt;
                ErrorLoggingSystem.Instance.AppendErrorMessage($"Smiler can carry: {cleanInt} powerups", 5f);
            }
            else
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid number of powerups: " + smilerPowerupSlots, 5f);
            }
        },

        playerPowerupSlots =>
        {
            if (int.TryParse(playerPowerupSlots, out int cleanInt) && cleanInt >= 0 && cleanInt <= 10)
            {
                ServerGameManager.Instance.playersMaxPowerupCount = cleanInt;
                ErrorLoggingSystem.Instance.AppendErrorMessage($"Backroomer can carry {cleanInt} powerups.", 5f);
            }
            else
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid number of powerups: " + playerPowerupSlots, 5f);
            }
        },

        spawnAmount =>
        {
            // Accepts 0 to 99. The message echoes the raw input, which can differ from the parsed
            // value, for example when it has surrounding spaces.
            if (int.TryParse(spawnAmount, out int cleanInt) && cleanInt >= 0 && cleanInt <= 99)
            {
                ServerGameManager.Instance.powerupSpawnBurstAmount = cleanInt;
                ErrorLoggingSystem.Instance.AppendErrorMessage("Changed powerup spawn amount: " + spawnAmount, 5f);
            }
            else
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid powerup amount: " + spawnAmount, 5f);
            }
        },

        spawnRate =>
        {
            if (int.TryParse(spawnRate, out int cleanInt) && cleanInt >= 0 && cleanInt <= 99)
            {
                ServerGameManager.Instance.powerupSpawnBurstEvery = cleanInt;
                ErrorLoggingSystem.Instance.AppendErrorMessage("Changed powerup spawn rate: " + spawnRate, 5f);
            }
            else
            {
                ErrorLoggingSystem.Instance.AppendErrorMessage("Invalid powerup amount: " + spawnRate, 5f);
            }
        });
    }

    /// <summary>
    /// Fills the server panel from the saved settings, then binds its buttons to UserCommandCenter
    /// commands. The lambdas are positional and must follow the order PopulateButtonClicks expects.
    /// </summary>
    public void PopulateServerFields(GameSettings settings)
    {
        GetComponent<ServerCommandController>().PopulateFields(settings);
        GetComponent<ServerCommandController>().PopulateButtonClicks(

        () =>
        {
            // Each command's out message is discarded, so the button gives no feedback text from
            // here.
            UserCommandCenter.instance.StartGameNormal(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.RespawnDeadPlayers(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.RandomTeleport(out string _, true);
        },
        () =>
        {
            // The button always requests a fixed batch of 10 powerups.
            UserCommandCenter.instance.SpawnPowerUps(10, true, out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.ChangeToLobby(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.SpawnKeys(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.ChangeWorld(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.RelocateKeys(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.SpawnEscapePoints(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.ForceEndGame(out string _, true);
        },
        () =>
        {
            UserCommandCenter.instance.StartGameManual(out string _, true);
        }
        );

        // The minimap and invincibility controls send requests through UserCommandCenter, and the
        // NetworkVariable listeners in AttachChangeListenrs then update the toggles.
        GetComponent<ServerCommandController>().PopulatePlayerStateListeners(

        (hiderVis, seekerVis) =>
        {
            UserCommandCenter.instance.SetMinimapVisibility(hiderVis, seekerVis, out string _, true);
        },

        inv =>
        {
            UserCommandCenter.instance.SetInvincibility(inv, out string _, true);
        });
    }

    public void PopulatePowerupValues(int powerupSlotsSmiler, int powerupSlotBackroomer, int spawnAmount, int spawnRate)
    {
        GetComponent<ServerCommandController>().PopulatePowerupFields(powerupSlotsSmiler, powerupSlotBackroomer, spawnAmount, spawnRate);
    }

    #endregion

    #region Change UI

    /// <summary>
    /// Does nothing while the stats or options panel is open. A host toggles server commands,
    /// approval and leaderboard together based on the server commands panel. A client toggles only
    /// the leaderboard. Example: a host with the panel closed gets toSet true, opens all three, and
    /// gets a confined, visible cursor with aim locked.
    /// </summary>
    public void ServerCommandsOrLeaderboardShow(bool IsHost)
    {
        if (tabMenu.activeSelf || (optionsMenu != null && optionsMenu.activeSelf)) { return; }
        bool toSet = !serverCommandsMenu.activeSelf;
        if (!IsHost)
        {
            toSet = !LeaderboardUI.activeSelf;
        }
        if (IsHost)
        {
            serverCommandsMenu.SetActive(toSet);
            approvalUIContainer.SetActive(toSet);
        }
        LeaderboardUI.SetActive(toSet);
        Cursor.lockState = toSet ? CursorLockMode.Confined : CursorLockMode.Locked;
        Cursor.visible = toSet;

        loaclNetworkPlayerGO = NetworkManager.Singleton.LocalClient.PlayerObject.gameObject;
        // Aim is locked while the panel is open, so mouse movement drives the cursor instead of
        // the camera.
        loaclNetworkPlayerGO.GetComponent<LocalPlayerInput>().SetLockAimState(toSet);
    }

    private void OptionsClose()
    {
        // optionsMenu is null after DisablePostGame, so it is found again here before use.
        if (optionsMenu == null)
        {
            optionsMenu = FindObjectsByType<OptionsHandler>(FindObjectsInactive.Include, FindObjectsSortMode.None)[0].gameObject;
        }
        // Blocked while the stats panel or leaderboard is open, so only one cursor-owning panel is
        // opened at a time.
        if (tabMenu.activeSelf || LeaderboardUI.activeSelf) { return; }
        // Uses activeInHierarchy, so a menu whose parent is inactive counts as closed and is
        // switched on.
        bool toSet = !optionsMenu.activeInHierarchy;
        optionsMenu.SetActive(toSet);
        Cursor.lockState = toSet ? CursorLockMode.Confined : CursorLockMode.Locked;
        Cursor.visible = toSet;

        loaclNetworkPlayerGO = NetworkManager.Singleton.LocalClient.PlayerObject.gameObject;
        loaclNetworkPlayerGO.GetComponent<LocalPlayerInput>().SetLockAimState(toSet);
    }

    #endregion

    /// <summary>
    /// Only the MapControls map is toggled with the component. The null check covers the first
    /// enable, which happens before AttachUI has made the asset.
    /// </summary>
    private void OnEnable()
    {
        if (mapInput != null)
        {
            mapInput.MapControls.Enable();
        }
    }

    private void OnDisable()
    {
        if (mapInput != null)
        {
            mapInput.MapControls.Disable();
        }
    }
}
