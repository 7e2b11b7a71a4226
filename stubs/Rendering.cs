// Stand-in for Unity's rendering, sound and platform services (UnityEngine, UnityEngine.VFX,
// UnityEngine.Rendering), kept as state: materials, renderers, cameras, canvases, animators, audio
// sources, the screen, the cursor, the application, quality settings, PlayerPrefs (kept in a file),
// screenshots (a blank PNG), visual effects and post-processing volumes. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Shader.PropertyToID keeps one shared table of small ids that Material and Animator key their
    /// values by, while the other classes hold plain fields that the host sets and reads back.
    /// </summary>
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new();
        public static int PropertyToID(string n) { if (!ids.TryGetValue(n, out var i)) ids[n] = i = ids.Count + 1; return i; }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new();
        public Material(Material source) { name = source.name; foreach (var kv in source.props) props[kv.Key] = kv.Value; }
        /// <summary>Host side: a blank placeholder material.</summary>
        public Material(string name = "Material") { this.name = name; }
        public void SetColor(string n, Color c) => props[Shader.PropertyToID(n)] = c;
        public Color GetColor(string n) => props.TryGetValue(Shader.PropertyToID(n), out var v) ? (Color)v : default;
        public void SetFloat(string n, float f) => props[Shader.PropertyToID(n)] = f;
        public float GetFloat(string n) => props.TryGetValue(Shader.PropertyToID(n), out var v) ? (float)v : 0;
        public void SetVector(string n, Vector4 v) => props[Shader.PropertyToID(n)] = v;
        public void SetVector(int id, Vector4 v) => props[id] = v;
    }

    public class Mesh : Object { }
    public class Sprite : Object { /// <summary>Host side: a blank placeholder sprite.</summary>
        public static Sprite Blank(string name) => new Sprite { name = name }; }

    public class Renderer : Component
    {
        [SerializeField] Material[] shared = { new Material("Default") };
        bool instanced;
        public bool allowOcclusionWhenDynamic = true;
        /// <summary>The renderer's materials as they are, without making per-renderer copies.</summary>
        public Material[] sharedMaterials { get => shared; set { shared = value; instanced = false; } }
        void Instance() { if (!instanced) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); instanced = true; } }
        /// <summary>Reading gives this renderer's own copies, as in Unity.</summary>
        public Material material { get { Instance(); return shared[0]; } set { shared = new[] { value }; instanced = true; } }
        public Material[] materials { get { Instance(); return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); instanced = true; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int i, Vector3 p) { if (i >= points.Length) positionCount = i + 1; points[i] = p; }
    }

    public class Light : Behaviour { }

    public class Camera : Behaviour
    {
        public bool useOcclusionCulling = true;
        public float fieldOfView = 60;
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera") && c.enabled);
        public Ray ScreenPointToRay(Vector3 p)
        {
            float nx = (p.x / Screen.width - 0.5f) * 2, ny = (p.y / Screen.height - 0.5f) * 2;
            float t = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var local = new Vector3(nx * t * Screen.width / Screen.height, ny * t, 1);
            // The ray starts at the camera's position here; Unity starts it on the camera's near
            // plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Canvas : Behaviour { public Camera worldCamera; public float planeDistance = 100; public int sortingOrder; }

    public struct AnimatorStateInfo { public float normalizedTime; public float length; }

    /// <summary>Parameters by hash; a trigger restarts the current state, whose normalizedTime grows at one per clipLength seconds.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new();
        readonly Dictionary<int, float> layers = new();
        float stateStart;
        public float clipLength = 1;
        /// <summary>
        /// Ids come from the table shared with shaders, given out in order of first use, so a name
        /// can get another id if names are first seen in a different order; Unity's StringToHash
        /// hashes the name and gives the same value each time.
        /// </summary>
        public static int StringToHash(string n) => Shader.PropertyToID("anim:" + n);
        public void SetFloat(int id, float v) => parameters[id] = v;
        public void SetBool(int id, bool v) => parameters[id] = v;
        public void SetTrigger(int id) { parameters[id] = true; stateStart = Time.time; }
        /// <summary>Host side: whether the trigger was set (it stays set, as no state machine consumes it here).</summary>
        public bool IsTriggerSet(int id) => parameters.TryGetValue(id, out var v) && v is bool b && b;
        public float GetLayerWeight(int layer) => layers.TryGetValue(layer, out var w) ? w : layer == 0 ? 1 : 0;
        public void SetLayerWeight(int layer, float w) => layers[layer] = w;
        /// <summary>A trigger starts its state at once here, so no transition is ever under way.</summary>
        public bool IsInTransition(int layer) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new() { normalizedTime = (Time.time - stateStart) / clipLength, length = clipLength };
    }

    public class AudioClip : Object
    {
        public float length = 1;
        /// <summary>Host side: a blank placeholder clip.</summary>
        public static AudioClip Blank(string name, float length = 1) => new AudioClip { name = name, length = length };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>
        /// time is a plain field that playback never advances, unlike Unity's, which reports the
        /// play position.
        /// </summary>
        public float volume = 1, pitch = 1, time;
        public bool loop;
        bool playing;
        float startedAt;
        public bool isPlaying => playing && (loop || clip == null || Time.time - startedAt < clip.length / MathF.Max(0.01f, MathF.Abs(pitch)));
        /// <summary>Host side: the one-shot clips played, in order.</summary>
        public readonly List<AudioClip> oneShots = new();
        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop() { playing = false; }
        public void PlayOneShot(AudioClip c, float volumeScale = 1) => oneShots.Add(c);
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
        public static bool pause;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawCube(Vector3 c, Vector3 s) { }
        public static void DrawMesh(Mesh m, Vector3 p, Quaternion r, Vector3 s) { }
    }

    public enum FullScreenMode { FullScreenWindow, Windowed }
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The mode argument is ignored; Unity's SetResolution also switches the full-screen mode.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static CursorLockMode lockState; public static bool visible = true; }

    public enum RuntimePlatform { LinuxPlayer, Android }
    public static class Application
    {
        /// <summary>The host may set it (for example to Android).</summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate = -1;
        public static string persistentDataPath => Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "backrooms-game");
    }

    public static class QualitySettings
    {
        public static string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int level = 3;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int i, bool applyExpensiveChanges = true) => level = Math.Clamp(i, 0, names.Length - 1);
    }

    /// <summary>Kept in a file (PlayerPrefs.FilePath), so values survive a restart.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;
        /// <summary>Host side: where the values are kept.</summary>
        public static string FilePath = Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> V
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                values = new(); loadedFrom = FilePath;
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    { int i = line.IndexOf('='); if (i > 0) values[Uri.UnescapeDataString(line[..i])] = Uri.UnescapeDataString(line[(i + 1)..]); }
                return values;
            }
        }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, V.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }
        /// <summary>
        /// Each Set and DeleteKey writes the whole file at once; Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        static void Set(string k, string v) { V[k] = v; Save(); }
        public static void DeleteKey(string k) { V.Remove(k); Save(); }
        public static void SetInt(string k, int v) => Set(k, v.ToString());
        public static void SetFloat(string k, float v) => Set(k, v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string k, string v) => Set(k, v);
        public static int GetInt(string k, int d = 0) => V.TryGetValue(k, out var s) && int.TryParse(s, out var v) ? v : d;
        public static float GetFloat(string k, float d = 0) => V.TryGetValue(k, out var s) && float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : d;
        public static string GetString(string k, string d = "") => V.TryGetValue(k, out var s) ? s : d;
    }

    public static class ScreenCapture
    {
        // A valid 1x1 transparent PNG: a blank placeholder for the screen.
        static readonly byte[] blankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
        /// <summary>
        /// The file is written at once and superSize is ignored; Unity writes the screenshot at the
        /// end of the frame.
        /// </summary>
        public static void CaptureScreenshot(string path, int superSize = 1) => File.WriteAllBytes(path, blankPng);
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public void Play() { }
        public void Stop() { }
        public void SetGradient(string n, Gradient g) { }
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { }
}
