/*
 * Holds the player's persistent options behind properties that read and write PlayerPrefs
 * directly, with no cached copy. Booleans are stored as ints, with per-key defaults. Several
 * setters raise an (old, new) event only when the value really changes, and the frame cap, quality
 * and audio setters apply the engine state at once. ClearPrefs deletes the listed keys and reports
 * what changed. One instance survives scene loads.
 */
using System.Net;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Persistent player settings. Every value lives in PlayerPrefs, so it is read back on the next
/// start; the engine-side ones (frame cap, quality, audio) are applied as they change.
/// </summary>
public class GenericGameSettings : MonoBehaviour
{
    public static GenericGameSettings Instance;

    [Header("Change events (old value, new value)")]
    public UnityEvent<bool, bool> CamOcclusionActivatedValueChanged = new();
    public UnityEvent<bool, bool> EnableCamShakeValueChange = new();
    public UnityEvent<bool, bool> ShowFPSValueChanged = new();
    public UnityEvent<bool, bool> ShowProtectiveLayersValueChanged = new();
    public UnityEvent<int, int> UsePostProcessingValueChanged = new();
    public UnityEvent<float, float> SensitivityValueChanged = new();
    public UnityEvent<bool, bool> HideTimerValueChanged = new();

    [Header("Defaults")]
    [SerializeField] private float defaultSensitivity = 10f;
    [SerializeField] private int defaultQualityLevel = 3;

    /// <summary>
    /// Every key read through GetBool needs an entry here, because the dictionary lookup throws for
    /// a missing key.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, bool> boolDefaults = new()
    {
        { "AudioOn", true }, { "CamOcclusionActivated", true }, { "EnableCamShake", true }, { "ShowSmilerEffect", true },
        { "ShowFPS", false }, { "ShowProtectiveLayers", true }, { "DebugAiming", false }, { "HideTimer", false }
    };

    /// <summary>
    /// These are the keys that ClearPrefs deletes, so a setting stored under a key missing from
    /// this list survives a reset.
    /// </summary>
    private static readonly string[] keys =
    {
        "AudioOn", "CamOcclusionActivated", "EnableCamShake", "ShowSmilerEffect", "ShowFPS", "FpsCap", "QualityLevel",
        "ShowProtectiveLayers", "DebugAiming", "PhysicsProfile", "UsePostProcessing", "Sensitivity", "DefaultServerIP", "HideTimer"
    };

    private void Awake()
    {
        // The first instance survives scene loads; a copy in a reloaded scene removes itself.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // Applies the stored frame cap, quality and audio once at startup, because those take
        // effect only through engine calls.
        ApplyEngineSettings();
    }

    public bool AudioOn { get => GetBool("AudioOn"); set { SetBool("AudioOn", value, null); ApplyEngineSettings(); } }
    public bool CamOcclusionActivated { get => GetBool("CamOcclusionActivated"); set => SetBool("CamOcclusionActivated", value, CamOcclusionActivatedValueChanged); }
    public bool EnableCamShake { get => GetBool("EnableCamShake"); set => SetBool("EnableCamShake", value, EnableCamShakeValueChange); }
    public bool ShowSmilerEffect { get => GetBool("ShowSmilerEffect"); set => SetBool("ShowSmilerEffect", value, null); }
    public bool ShowFPS { get => GetBool("ShowFPS"); set => SetBool("ShowFPS", value, ShowFPSValueChanged); }
    /// <summary>
    /// -1 is the default, and as Application.targetFrameRate it lets the platform choose its own
    /// rate.
    /// </summary>
    public int FpsCap { get => PlayerPrefs.GetInt("FpsCap", -1); set { PlayerPrefs.SetInt("FpsCap", value); ApplyEngineSettings(); } }
    public int QualityLevel { get => PlayerPrefs.GetInt("QualityLevel", defaultQualityLevel); set { PlayerPrefs.SetInt("QualityLevel", value); ApplyEngineSettings(); } }
    public bool ShowProtectiveLayers { get => GetBool("ShowProtectiveLayers"); set => SetBool("ShowProtectiveLayers", value, ShowProtectiveLayersValueChanged); }
    public bool DebugAiming { get => GetBool("DebugAiming"); set => SetBool("DebugAiming", value, null); }
    /// <summary>
    /// PhysicsProfile and DefaultServerIP raise no event and apply nothing, so readers see a new
    /// value only the next time they read it.
    /// </summary>
    public int PhysicsProfile { get => PlayerPrefs.GetInt("PhysicsProfile", 0); set => PlayerPrefs.SetInt("PhysicsProfile", value); }
    public bool HideTimer { get => GetBool("HideTimer"); set => SetBool("HideTimer", value, HideTimerValueChanged); }
    public string DefaultServerIP { get => PlayerPrefs.GetString("DefaultServerIP", IPAddress.Loopback.ToString()); set => PlayerPrefs.SetString("DefaultServerIP", value); }

    public int UsePostProcessing
    {
        get => PlayerPrefs.GetInt("UsePostProcessing", 0);
        set
        {
            // The old value is read before writing so the event can report it. For example,
            // changing 0 to 2 fires (0, 2), while writing 2 over 2 fires nothing.
            int old = UsePostProcessing;
            PlayerPrefs.SetInt("UsePostProcessing", value);
            Raise(UsePostProcessingValueChanged, old, value);
        }
    }

    public float Sensitivity
    {
        get => PlayerPrefs.GetFloat("Sensitivity", defaultSensitivity);
        set
        {
            float old = Sensitivity;
            PlayerPrefs.SetFloat("Sensitivity", value);
            Raise(SensitivityValueChanged, old, value);
        }
    }

    /// <summary>
    /// Deletes every stored setting, so the defaults are back; listeners hear each value that
    /// changed by it.
    /// </summary>
    public void ClearPrefs()
    {
        // Each value that has an event is captured before deletion, so it can be compared with the
        // default that replaces it. For example, a stored ShowFPS of true becomes false and fires
        // (true, false).
        bool occlusion = CamOcclusionActivated, shake = EnableCamShake, fps = ShowFPS, protective = ShowProtectiveLayers, timer = HideTimer;
        int post = UsePostProcessing;
        float sensitivity = Sensitivity;

        foreach (string key in keys) PlayerPrefs.DeleteKey(key);

        Raise(CamOcclusionActivatedValueChanged, occlusion, CamOcclusionActivated);
        Raise(EnableCamShakeValueChange, shake, EnableCamShake);
        Raise(ShowFPSValueChanged, fps, ShowFPS);
        Raise(ShowProtectiveLayersValueChanged, protective, ShowProtectiveLayers);
        Raise(HideTimerValueChanged, timer, HideTimer);
        Raise(UsePostProcessingValueChanged, post, UsePostProcessing);
        Raise(SensitivityValueChanged, sensitivity, Sensitivity);
        // Engine settings are applied last, after the deletes, so the frame cap, quality and audio
        // also return to their defaults.
        ApplyEngineSettings();
    }

    private void ApplyEngineSettings()
    {
        Application.targetFrameRate = FpsCap;
        QualitySettings.SetQualityLevel(QualityLevel);
        AudioListener.pause = !AudioOn;
        AudioListener.volume = AudioOn ? 1 : 0;
    }

    /// <summary>
    /// A stored 1 reads as true and any other stored int reads as false. With nothing stored, the
    /// default from boolDefaults is used.
    /// </summary>
    private bool GetBool(string key) => PlayerPrefs.GetInt(key, boolDefaults[key] ? 1 : 0) == 1;

    private void SetBool(string key, bool value, UnityEvent<bool, bool> changed)
    {
        bool old = GetBool(key);
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        // Settings passed a null event, such as ShowSmilerEffect and DebugAiming, are written
        // without notifying anyone.
        if (changed != null) Raise(changed, old, value);
    }

    private static void Raise<T>(UnityEvent<T, T> changed, T old, T value)
    {
        // Equals compares the values, so the event fires only on a real change and not when the
        // same value is written again.
        if (!Equals(old, value)) changed.Invoke(old, value);
    }
}
