// Stand-in for Unity's input (UnityEngine.Input and UnityEngine.InputSystem): legacy key, scroll and
// touch queries (no touch screen here), and input actions bound to named controls ("<Keyboard>/e",
// "<Mouse>/delta", 2D composites) that raise started/performed/canceled. The host side presses,
// holds, releases and sets the controls; there is no device here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only these keys exist here, numbered from 0. In Unity's KeyCode, Alpha0 is 48, so casts
    /// between ints and keys give other results than in Unity.
    /// </summary>
    public enum KeyCode { Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, P, T }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch { public int fingerId; public Vector2 position, deltaPosition; public TouchPhase phase; }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), down = new();
        /// <summary>
        /// No touch ever exists in this stub, so touchCount is always 0. Unity reports the touches
        /// of the device.
        /// </summary>
        static readonly Touch[] touches = new Touch[0];
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int i) => touches[i];

        /// <summary>Host side: the key goes down for the next frame and stays held until released.</summary>
        public static void PressKey(KeyCode k) { if (held.Add(k)) down.Add(k); }
        public static void ReleaseKey(KeyCode k) => held.Remove(k);
        /// <summary>Host side: a wheel movement during the next frame.</summary>
        public static void Scroll(Vector2 d) => mouseScrollDelta = d;
        internal static void EndFrame() { down.Clear(); mouseScrollDelta = Vector2.zero; }
        internal static void ResetHost() { held.Clear(); EndFrame(); }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputBinding
    {
        public string path;
        public Dictionary<string, string> parts;
        internal object Read()
        {
            if (parts == null) return InputSystemHost.Get(path);
            float P(string n) => parts.TryGetValue(n, out var p) && InputSystemHost.Get(p) is float f ? f : 0;
            // A 2D composite here gives the raw part difference: up and right held together read
            // (1, 1). Unity's 2D vector composite normalizes by default and would give about
            // (0.71, 0.71).
            return new Vector2(P("Right") - P("Left"), P("Up") - P("Down"));
        }
        internal bool Uses(string p) => path == p || (parts != null && parts.ContainsValue(p));
    }

    public class InputAction
    {
        public string name { get; }
        public InputActionType type { get; }
        public readonly List<InputBinding> bindings = new();
        public event Action<CallbackContext> started, performed, canceled;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        object value;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name; this.type = type;
            if (binding != null) bindings.Add(new InputBinding { path = binding });
        }

        public readonly struct CallbackContext
        {
            readonly InputAction a;
            internal CallbackContext(InputAction a) { this.a = a; }
            public T ReadValue<T>() where T : struct => a.ReadValue<T>();
        }

        public T ReadValue<T>() where T : struct
        {
            if (value is T t) return t;
            // When T does not match the stored value, Unity's input system throws. This stub
            // instead gives the vector's length for float, a test against 0.5 for bool, and
            // default for any other type.
            if (typeof(T) == typeof(float) && value is Vector2 v) return (T)(object)v.magnitude;
            if (typeof(T) == typeof(bool)) return (T)(object)(value is float f && f >= 0.5f);
            return default;
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true; phase = InputActionPhase.Waiting; value = Zero;
            InputSystemHost.actions.Add(this);
        }
        public void Disable()
        {
            if (!enabled) return;
            if (Active(value)) { value = Zero; phase = InputActionPhase.Canceled; canceled?.Invoke(new CallbackContext(this)); }
            enabled = false; phase = InputActionPhase.Disabled;
            InputSystemHost.actions.Remove(this);
        }

        object Zero => bindings.Any(b => b.parts != null) || type == InputActionType.Value && !IsButtonLike ? (object)Vector2.zero : 0f;
        bool IsButtonLike => type == InputActionType.Button;
        static bool Active(object v) => v is float f ? f >= 0.5f : v is Vector2 x && x != Vector2.zero;

        internal void ControlChanged(string path)
        {
            if (!bindings.Any(b => b.Uses(path))) return;
            object nv = Zero;
            foreach (var b in bindings)
            {
                var r = b.Read();
                if (r is Vector2 v2 && (!(nv is Vector2 cur) || v2.magnitude > cur.magnitude)) nv = v2;
                else if (r is float f && (!(nv is float c2) || f > c2)) nv = f;
            }
            bool was = Active(value), now = Active(nv);
            bool changed = !Equals(nv, value);
            value = nv;
            var ctx = new CallbackContext(this);
            if (!was && now) { phase = InputActionPhase.Started; Raise(started, ctx); phase = InputActionPhase.Performed; Raise(performed, ctx); }
            else if (was && now && changed && !IsButtonLike) { phase = InputActionPhase.Performed; Raise(performed, ctx); }
            else if (was && !now) { phase = InputActionPhase.Canceled; Raise(canceled, ctx); phase = InputActionPhase.Waiting; }
        }

        // As the input system does, an exception in one callback is reported and the others still run.
        static void Raise(Action<CallbackContext> handlers, CallbackContext ctx)
        {
            foreach (var d in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try { ((Action<CallbackContext>)d)(ctx); }
                catch (Exception e) { Engine.onScriptException(e); }
            }
        }
    }

    public struct CompositeSyntax
    {
        readonly InputBinding b;
        internal CompositeSyntax(InputBinding b) { this.b = b; }
        public CompositeSyntax With(string part, string path) { b.parts[part] = path; return this; }
    }

    public static class InputActionSetupExtensions
    {
        public static InputAction AddBinding(this InputAction a, string path) { a.bindings.Add(new InputBinding { path = path }); return a; }
        public static CompositeSyntax AddCompositeBinding(this InputAction a, string composite)
        {
            var b = new InputBinding { path = composite, parts = new() };
            a.bindings.Add(b);
            return new CompositeSyntax(b);
        }
        public static InputAction AddAction(this InputActionMap m, string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var a = new InputAction(name, type, binding);
            m.actions.Add(a);
            return a;
        }
    }

    public class InputActionMap
    {
        public string name { get; }
        public readonly List<InputAction> actions = new();
        public InputActionMap(string name = null) { this.name = name; }
        public void Enable() { foreach (var a in actions) a.Enable(); }
        public void Disable() { foreach (var a in actions) a.Disable(); }
    }

    public class InputActionAsset : ScriptableObject
    {
        public readonly List<InputActionMap> actionMaps = new();
        public InputActionMap AddActionMap(string n) { var m = new InputActionMap(n); actionMaps.Add(m); return m; }
        public void Enable() { foreach (var m in actionMaps) m.Enable(); }
        public void Disable() { foreach (var m in actionMaps) m.Disable(); }
    }

    /// <summary>Host side: the controls' current values; setting one updates the enabled actions bound to it.</summary>
    public static class InputSystemHost
    {
        static readonly Dictionary<string, object> controls = new();
        internal static readonly List<InputAction> actions = new();
        internal static object Get(string path) => controls.TryGetValue(path, out var v) ? v : path.Contains("delta") || path.Contains("Stick") || path.Contains("2DVector") ? Vector2.zero : 0f;
        public static void Set(string path, object value)
        {
            controls[path] = value;
            foreach (var a in actions.ToList()) a.ControlChanged(path);
        }
        public static void Press(string path) => Set(path, 1f);
        public static void Release(string path) => Set(path, 0f);
        internal static void Reset() { controls.Clear(); actions.Clear(); }
    }
}
