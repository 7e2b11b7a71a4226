/*
 * Connects a host's settings and command panel to callbacks supplied by game code, and later
 * removes those callbacks. Its input fields, toggles and buttons are bound to the supplied
 * actions. The expected sequence is to fill the fields from settings, attach the pre-game and
 * player-state listeners and the button actions, switch to the in-game layout when the game
 * starts, and call PostGameCleanup afterwards so the next game can attach fresh callbacks. A "more
 * options" toggle resizes the scroll area and reveals extra sections. A single instance is kept in
 * a static field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ServerCommandController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys itself in Awake.
    /// </summary>
    public static ServerCommandController instance;

    [Header("Field Intialization Related")]
    [SerializeField] TMP_InputField maxPlayersInput , gameLengthInput;
    [SerializeField] Toggle joinApprovalToggle, initialBlackoutToggle, inGameJoinToggle, customizationToggle, 
        PowerUpsToggle;
    [SerializeField] TMP_InputField keysToSpawnCount;
    [SerializeField] TMP_InputField powerupSlotsBackroomerInput, powerupSlotsSmilerInput, powerupSpawnAmountInput, powerupSpawnSecondsInput;
    [SerializeField] Toggle activateMapSmilerToggle, activateMapBackroomerToggle, invincibleBackroomerToggle;

    [SerializeField] Toggle moreOptionsToggle;

    [Header("Positioning settings")]
    [SerializeField] RectTransform scrollMenu;
    [SerializeField] RectTransform contentMenu;
    [SerializeField] RectTransform PreGameSettings, PlayerStates, ManualServerCommands;
    [SerializeField] RectTransform spacer;
    /// <summary>
    /// Bottom offsets of the scroll view: the smaller "on" value moves its lower edge down, so it
    /// grows while more options are shown.
    /// </summary>
    [SerializeField] float scrollOffHeight = 300;
    [SerializeField] float scrollOnHeight = 30 ;
    /// <summary>
    /// Content height switches from 700 to 1500 so the scroll range covers the sections that become
    /// visible.
    /// </summary>
    [SerializeField] float contentoffHeight = 700;
    [SerializeField] float contentOnHeight = 1500;

    [Header("Server Action buttons")]
    [SerializeField] Button normalStartGame;
    [SerializeField] Button startGame, respawnPlayers, teleportPlayers, spawnPowerUps, goTestWorld;
    [SerializeField] Button spawnKeys, goGameWorld, relocateKeys, spawnEscapePoints, endGame;

    void Awake()
    {
        // A duplicate is removed before it can register any listener.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        // When on, the scroll view's bottom offset is 30 and the content is 1500 high, with the
        // player-state and manual-command sections shown. When off, the values are 300 and 700 and
        // those sections are hidden.
        moreOptionsToggle.onValueChanged.AddListener((bool val) => {
            scrollMenu.offsetMin = new Vector2(scrollMenu.offsetMin.x, val ? scrollOnHeight : scrollOffHeight);
            var sd=contentMenu.sizeDelta;
            sd.y = val ? contentOnHeight : contentoffHeight;
            contentMenu.sizeDelta = sd;

            PlayerStates.gameObject.SetActive(val);
            ManualServerCommands.gameObject.SetActive(val);
        });
        // Unity raises onValueChanged only when the value actually changes, so this runs the
        // listener only if the toggle started on. Otherwise the layout stays as authored.
        moreOptionsToggle.isOn = false;

    }
    /// <summary>
    /// Each action is added rather than swapped in, so calling this twice without PostGameCleanup
    /// makes each button run both actions. The manualGameStart action goes to the startGame button.
    /// </summary>
    public void PopulateButtonClicks(UnityAction normalStartGame , UnityAction respawnPlayers, UnityAction teleportPlayers, UnityAction spawnPowerUps, UnityAction goTestWorld,
        UnityAction spawnKeys, UnityAction goGameWorld, UnityAction relocateKeys, UnityAction spawnEscapePoints, UnityAction endGame,
        UnityAction manualGameStart)
    {
        // "this." is needed because the parameters share the button names.
        this.normalStartGame.onClick.AddListener(normalStartGame);
        startGame.onClick.AddListener(manualGameStart);
        this.respawnPlayers.onClick.AddListener(respawnPlayers);
        this.teleportPlayers.onClick.AddListener(teleportPlayers);
        this.spawnPowerUps.onClick.AddListener(spawnPowerUps);
        this.goTestWorld.onClick.AddListener(goTestWorld);
        this.spawnKeys.onClick.AddListener(spawnKeys);
        this.goGameWorld.onClick.AddListener(goGameWorld);
        this.relocateKeys.onClick.AddListener(relocateKeys);
        this.spawnEscapePoints.onClick.AddListener(spawnEscapePoints);
        this.endGame.onClick.AddListener(endGame);
    }
    /// <summary>
    /// Removes the listeners that the Populate methods add. The more-options layout listener from
    /// Awake is kept, so resetting that toggle below still collapses the panel.
    /// </summary>
    public void PostGameCleanup()
    {
        // Clears the keys count so the next game starts with an empty field.
        keysToSpawnCount.text = "";
        maxPlayersInput.onEndEdit.RemoveAllListeners();
        gameLengthInput.onEndEdit.RemoveAllListeners();
        customizationToggle.onValueChanged.RemoveAllListeners();
        joinApprovalToggle.onValueChanged.RemoveAllListeners();
        PowerUpsToggle.onValueChanged.RemoveAllListeners();
        keysToSpawnCount.onEndEdit.RemoveAllListeners();
        powerupSlotsBackroomerInput.onEndEdit.RemoveAllListeners();
        powerupSlotsSmilerInput.onEndEdit.RemoveAllListeners();
        powerupSpawnAmountInput.onEndEdit.RemoveAllListeners();
        powerupSpawnSecondsInput.onEndEdit.RemoveAllListeners();
        activateMapSmilerToggle.onValueChanged.RemoveAllListeners();
        activateMapBackroomerToggle.onValueChanged.RemoveAllListeners();
        invincibleBackroomerToggle.onValueChanged.RemoveAllListeners();

        normalStartGame.onClick.RemoveAllListeners();
        startGame.onClick.RemoveAllListeners();
        respawnPlayers.onClick.RemoveAllListeners();
        teleportPlayers.onClick.RemoveAllListeners();
        spawnPowerUps.onClick.RemoveAllListeners();
        goTestWorld.onClick.RemoveAllListeners();
        spawnKeys.onClick.RemoveAllListeners();
        goGameWorld.onClick.RemoveAllListeners();
        relocateKeys.onClick.RemoveAllListeners();
        spawnEscapePoints.onClick.RemoveAllListeners();
        endGame.onClick.RemoveAllListeners();

        moreOptionsToggle.isOn = false;
        // Restores the pre-game layout.
        OrganizeUI(false);
    }
    /// <summary>
    /// Uses isOn, which raises onValueChanged for each toggle whose value changes. If this is
    /// called after listeners are attached, these initial values are relayed to them.
    /// </summary>
    public void PopulateFields(GameSettings initialGameSettings)
    {
        // Seconds are shown as minutes, e.g. 600 becomes "10".
        gameLengthInput.text = Mathf.RoundToInt(initialGameSettings.gameLengthInSeconds / 60).ToString();
        joinApprovalToggle.isOn = initialGameSettings.approveJoin;
        initialBlackoutToggle.isOn = initialGameSettings.initialBlackout;
        PowerUpsToggle.isOn = initialGameSettings.allowPowerUps;
        inGameJoinToggle.isOn = initialGameSettings.allowInGameJoin;
        // The smiler map and invincibility toggles always start on, whatever the settings hold.
        activateMapSmilerToggle.isOn = true;
        activateMapBackroomerToggle.isOn = initialGameSettings.enableMap;
        invincibleBackroomerToggle.isOn = true;
        maxPlayersInput.text = initialGameSettings.maxPlayers.ToString();
        customizationToggle.isOn = initialGameSettings.allowPlayerCustomizations;
    }
    /// <summary>
    /// SetTextWithoutNotify raises no change event, so these fields can be refreshed while edit
    /// listeners are attached. The smiler count is the first parameter but fills the second field.
    /// </summary>
    public void PopulatePowerupFields(int powerupSlotsSmiler, int powerupSlotBackroomer, int spawnAmount, int spawnRate)
    {
        powerupSlotsBackroomerInput.SetTextWithoutNotify(powerupSlotBackroomer.ToString());
        powerupSlotsSmilerInput.SetTextWithoutNotify(powerupSlotsSmiler.ToString());
        powerupSpawnAmountInput.SetTextWithoutNotify(spawnAmount.ToString());
        powerupSpawnSecondsInput.SetTextWithoutNotify(spawnRate.ToString());
    }
    /// <summary>
    /// Each text callback receives the raw field string when editing ends; parsing and validation
    /// are up to the callee.
    /// </summary>
    public void PopulatePreGameListeners(
        UnityAction<string> maxPlayerChanged, UnityAction<string> gameLengthChanged, UnityAction<bool> allowCustomizationChanged,
        UnityAction<bool> approvalRequredChanged, UnityAction<string> keysToSpawnChanged,
        UnityAction<bool> onPowerupChanged, UnityAction<string> smilerPowerSlotsChanged,
        UnityAction<string> backPowerSlotsChanged, UnityAction<string> spawnAmountChanged, UnityAction<string> spawnRateChanged)
    {
        maxPlayersInput.onEndEdit.AddListener(maxPlayerChanged);
        gameLengthInput.onEndEdit.AddListener(gameLengthChanged);
        customizationToggle.onValueChanged.AddListener(allowCustomizationChanged);
        joinApprovalToggle.onValueChanged.AddListener(approvalRequredChanged);
        keysToSpawnCount.onEndEdit.AddListener(keysToSpawnChanged);
        PowerUpsToggle.onValueChanged.AddListener(onPowerupChanged);
        powerupSlotsBackroomerInput.onEndEdit.AddListener(backPowerSlotsChanged);
        powerupSlotsSmilerInput.onEndEdit.AddListener(smilerPowerSlotsChanged);
        powerupSpawnAmountInput.onEndEdit.AddListener(spawnAmountChanged);
        powerupSpawnSecondsInput.onEndEdit.AddListener(spawnRateChanged);
    }
    /// <summary>
    /// A null argument leaves that toggle unchanged. Values are set without notifying, so state
    /// pushed in here is not relayed back through the player-state listeners.
    /// </summary>
    public void ChangeStateToggleState(bool? playerMap = null, bool? smilerMap = null, bool? isInvincible = null)
    {
        if(playerMap.HasValue)
            activateMapBackroomerToggle.SetIsOnWithoutNotify(playerMap.Value);
        if(smilerMap.HasValue)
            activateMapSmilerToggle.SetIsOnWithoutNotify(smilerMap.Value);
        if(isInvincible.HasValue)
            invincibleBackroomerToggle.SetIsOnWithoutNotify(isInvincible.Value);
    }
    public void PopulatePlayerStateListeners( UnityAction<bool, bool> smilerPlayerMapChange , UnityAction<bool> backroomerInvincibilityChanged)
    {
        // Either map toggle sends both current states, backroomer first. For example, switching
        // the smiler toggle on while the backroomer one is off calls smilerPlayerMapChange(false,
        // true).
        UnityAction<bool> releaySmilerMapChange = (_) => smilerPlayerMapChange(activateMapBackroomerToggle.isOn, activateMapSmilerToggle.isOn);

        activateMapSmilerToggle.onValueChanged.AddListener(releaySmilerMapChange);
        activateMapBackroomerToggle.onValueChanged.AddListener(releaySmilerMapChange);
        invincibleBackroomerToggle.onValueChanged.AddListener(backroomerInvincibilityChanged);

    }
    public void GameStartUI()
    {
        OrganizeUI(true);
    }
    /// <summary>
    /// A started game hides the pre-game settings and shows the spacer; otherwise the reverse.
    /// </summary>
    public void OrganizeUI(bool gameStarted)
    {
        if (gameStarted)
        {
            PreGameSettings.gameObject.SetActive(false);
            spacer.gameObject.SetActive(true);
        }
        else
        {
            PreGameSettings.gameObject.SetActive(true);
            spacer.gameObject.SetActive(false);
        }
    }
}
