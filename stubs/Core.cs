// Stand-in for the Unity engine core (UnityEngine): objects, components, transforms, the
// MonoBehaviour life cycle, coroutines, Invoke, time, logging and scenes. There is no Unity here;
// this runs the game's scripts headless. The members marked "host side" are for the start (run/)
// and the tests, which play the engine's part: they build scenes and step the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float h = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public class ColorUsageAttribute : Attribute { public ColorUsageAttribute(bool alpha, bool hdr) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }

    public enum FindObjectsSortMode { None }
    public enum FindObjectsInactive { Include }
    public enum Space { World, Self }

    /// <summary>Base of every engine object, with Unity's null rule: a destroyed object equals null.</summary>
    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string _name;
        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a) && !Alive(b)) return true;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        /// <summary>Removes the object at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (!Alive(obj)) return;
            if (t > 0) Engine.Schedule(t, () => Destroy(obj));
            else Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneName = SceneManager.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, position, rotation, true);

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.Find<T>(includeInactive);
        public static T FindObjectOfType<T>() where T : Object => Engine.Find<T>(false).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => Engine.Find<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode mode) where T : Object => Engine.Find<T>(inactive == FindObjectsInactive.Include);
    }

    /// <summary>
    /// CreateInstance below is a plain new T(). Unity's CreateInstance calls Awake and OnEnable on
    /// the new asset, which does not happen here, and this one also requires a public parameterless
    /// constructor.
    /// </summary>
    public class ScriptableObject : Object
    {
        /// <summary>Host side: assets are plain instances.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool isTemplate;
        internal string sceneName;
        bool _active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool ui = types.Contains(typeof(RectTransform));
            components.Add(ui ? new RectTransform() : new Transform());
            components[0].gameObject = this;
            sceneName = SceneManager.GetActiveScene().name;
            Engine.objects.Add(this);
            foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        /// <summary>Host side: a prefab, a template that is never awake; Instantiate makes live copies.</summary>
        public static GameObject CreatePrefab(string name, params Type[] types)
        {
            Engine.templateDepth++;
            try { var go = new GameObject(name, types) { isTemplate = true }; go.sceneName = null; return go; }
            finally { Engine.templateDepth--; }
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !IsTemplate && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsTemplate => transform.root.gameObject.isTemplate;

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool before = activeInHierarchy;
            _active = value;
            if (before != activeInHierarchy) Engine.HierarchyActivationChanged(this, activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(RectTransform) && !(transform is RectTransform))
            {
                var old = transform; var rt = new RectTransform { gameObject = this };
                rt.CopyFrom(old); components[0] = rt; return rt;
            }
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            Engine.InitSerialized(c);
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            // The object itself is always searched; its children only while active, unless asked.
            void Walk(GameObject g)
            {
                if (g != this && !includeInactive && !g.activeInHierarchy && !g.IsTemplate) return;
                list.AddRange(g.GetComponents<T>());
                foreach (var ch in g.transform.children.ToArray()) Walk(ch.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        /// <summary>
        /// Compares the strings only, so a tag that is not defined in the project gives false here,
        /// where Unity's CompareTag reports an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void CopyFrom(Transform o)
        {
            _parent = o._parent; children.AddRange(o.children); foreach (var c in children) c._parent = this;
            if (_parent != null) _parent.children[_parent.children.IndexOf(o)] = this;
            localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale;
        }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        /// <summary>
        /// Looks only at direct children by exact name. Unity's Transform.Find also accepts a
        /// slash-separated path such as "Arm/Hand" and walks down it, which here finds nothing.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (p == null && !gameObject.isTemplate) gameObject.sceneName ??= SceneManager.GetActiveScene().name;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.HierarchyActivationChanged(gameObject, gameObject.activeInHierarchy);
            Engine.ParentChanged(this);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(rotation) * (p - position); var s = lossyScale;
            return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void Translate(Vector3 t, Space space = Space.Self) => position += space == Space.World ? t : rotation * t;
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain stored fields with no layout behind them, so setting offsetMin here
        /// changes nothing else. In Unity, offsetMin is derived from the anchors, anchoredPosition
        /// and sizeDelta, and setting it moves those.
        /// </summary>
        public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta, offsetMin, pivot = new Vector2(0.5f, 0.5f);
    }

    public class YieldInstruction { }
    public class AsyncOperation : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float s) { seconds = s; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> p; public WaitUntil(Func<bool> p) { this.p = p; } public override bool keepWaiting => !p(); }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> p; public WaitWhile(Func<bool> p) { this.p = p; } public override bool keepWaiting => p(); }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal IEnumerator root;
        internal object waitingOn;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour o, IEnumerator e) { owner = o; root = e; stack.Push(e); }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledCalled;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.root == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);
        public void Invoke(string methodName, float time) => Engine.Schedule(time, () => Engine.Call(this, methodName), this);
        public static void print(object message) => Debug.Log(message);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; internal set; } = 1f / 60;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Advances by the simulated frame time in Step, not by the wall clock as in Unity, so it
        /// stays equal to Time.time between resets.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;
    }

    public enum LogType { Log, Warning, Error }
    public static class Debug
    {
        /// <summary>Host side: every log line goes here, to standard output by default.</summary>
        public static Action<LogType, string> logSink = (t, m) => { if (t != LogType.Log || verbose) Console.WriteLine("[" + t + "] " + m); };
        /// <summary>Host side: plain Debug.Log lines (many scripts log every frame) are printed only with GAME_VERBOSE=1.</summary>
        public static bool verbose = Environment.GetEnvironmentVariable("GAME_VERBOSE") == "1";
        /// <summary>
        /// A null message reaches the sink as null, and the default sink then prints an empty
        /// message, where Unity's Debug.Log prints "Null".
        /// </summary>
        public static void Log(object m) => logSink(LogType.Log, m?.ToString());
        public static void LogWarning(object m) => logSink(LogType.Warning, m?.ToString());
        public static void LogError(object m) => logSink(LogType.Error, m?.ToString());
        /// <summary>
        /// The body is empty, so nothing is drawn, where Unity draws the line in the editor's Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    /// <summary>Host side: the engine's frame loop and object bookkeeping.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static int templateDepth;
        static int deferDepth;
        static readonly List<MonoBehaviour> deferred = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly List<(float at, Action act, MonoBehaviour owner)> timers = new();
        static readonly HashSet<Object> toDestroy = new();
        static float fixedAccumulator;
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new();

        /// <summary>Host side: runs after Update and before LateUpdate each frame (physics, tweens).</summary>
        public static event Action OnFrame;
        /// <summary>Host side: runs at every fixed step after FixedUpdate.</summary>
        public static event Action OnFixedStep;
        /// <summary>Host side: runs at the very end of a frame, after destruction and scene loads.</summary>
        public static event Action OnEndOfFrame;
        /// <summary>Host side: an exception thrown by a script is reported here and the frame goes on.</summary>
        public static Action<Exception> onScriptException = e => Debug.LogError(e.InnerException ?? e);

        /// <summary>Host side: resets the whole world (used between tests).</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); deferred.Clear(); coroutines.Clear(); timers.Clear(); toDestroy.Clear();
            deferDepth = 0; templateDepth = 0; fixedAccumulator = 0;
            Time.time = 0; Time.realtimeSinceStartup = 0; Time.levelLoadTime = 0;
            OnFrame = null; OnFixedStep = null; OnEndOfFrame = null;
            SceneManager.ResetHost();
            Input.ResetHost();
            InputSystem.InputSystemHost.Reset();
            DG.Tweening.DOTween.KillAllHost();
            Physics.ResetHost();
            Unity.Netcode.NetworkManager.ResetHost();
        }

        /// <summary>Host side: runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            Time.deltaTime = dt; Time.time += dt; Time.realtimeSinceStartup += dt;
            fixedAccumulator += dt;
            // There is no cap on catching up: after a long dt, every missed fixed step runs in
            // this frame, whereas Unity limits one frame's fixed steps through
            // Time.maximumDeltaTime.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                // needStarted is false, so on a script's first frame FixedUpdate runs before its
                // Start, which only comes in the Start loop after this one. Unity calls Start
                // before the first FixedUpdate as well as before the first Update.
                ForEachLive("FixedUpdate", false);
                Safe(() => OnFixedStep?.Invoke());
            }
            foreach (var mb in LiveBehaviours())
                if (!mb.started && mb.isActiveAndEnabled) { mb.started = true; Call(mb, "Start"); }
            ForEachLive("Update", true);
            RunTimers();
            RunCoroutines(false);
            Safe(() => OnFrame?.Invoke());
            ForEachLive("LateUpdate", true);
            RunCoroutines(true);
            FlushDestroy();
            Safe(SceneManager.ProcessPending);
            FlushDestroy();
            Safe(() => OnEndOfFrame?.Invoke());
            Input.EndFrame();
        }

        /// <summary>Host side: runs frames of the fixed step for the given seconds.</summary>
        public static void Run(float seconds, float dt = 1f / 60)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / dt));
            for (int i = 0; i < frames; i++) Step(dt);
        }

        static void Safe(Action a) { try { a(); } catch (Exception e) { onScriptException(e); } }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) yield return mb;
            }
        }

        static void ForEachLive(string method, bool needStarted)
        {
            foreach (var mb in LiveBehaviours())
                if (mb.enabled && (!needStarted || mb.started)) Call(mb, method);
        }

        internal static MethodInfo FindMethod(Type t, string name, int args)
        {
            if (methodCache.TryGetValue((t, name + args), out var m)) return m;
            for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                if (m != null) break;
            }
            return methodCache[(t, name + args)] = m;
        }

        /// <summary>Calls a message method (Awake, Update, OnTriggerEnter…) if the script has one.</summary>
        public static void Call(Component c, string method, params object[] args)
        {
            var m = FindMethod(c.GetType(), method, args.Length);
            if (m == null) return;
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { onScriptException(e.InnerException); }
        }

        /// <summary>Sends a message to every live, enabled script on the object.</summary>
        public static void SendMessage(GameObject go, string method, params object[] args)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed) Call(mb, method, args);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && !mb.enabledCalled) { mb.enabledCalled = true; Call(mb, "OnEnable"); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour mb || templateDepth > 0 || c.gameObject.IsTemplate) return;
            if (deferDepth > 0) deferred.Add(mb); else Awaken(mb);
        }

        /// <summary>Host side: builds objects whose Awake waits until the block ends, as Unity's loader does.</summary>
        public static void Deferred(Action build)
        {
            deferDepth++;
            try { build(); }
            finally
            {
                if (--deferDepth == 0)
                {
                    var list = deferred.ToList(); deferred.Clear();
                    foreach (var mb in list) Awaken(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is not MonoBehaviour mb || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.enabledCalled) { mb.enabledCalled = true; Call(mb, "OnEnable"); }
            else if (!mb.enabled && mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            if (go.IsTemplate) return;
            foreach (var c in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (c.gameObject.activeInHierarchy != active) continue;
                if (active)
                {
                    if (deferDepth > 0 && !c.awoken) { if (!deferred.Contains(c)) deferred.Add(c); continue; }
                    if (!c.awoken) Awaken(c);
                    else if (c.enabled && !c.enabledCalled) { c.enabledCalled = true; Call(c, "OnEnable"); }
                }
                else
                {
                    if (c.enabledCalled) { c.enabledCalled = false; Call(c, "OnDisable"); }
                    StopCoroutines(c, x => true);
                }
            }
        }

        internal static void ParentChanged(Transform t) => Safe(() => ParentChangedHook?.Invoke(t));
        internal static Action<Transform> ParentChangedHook;

        internal static T[] Find<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || go.IsTemplate || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) list.Add(g);
                foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            }
            return list.ToArray();
        }

        internal static void QueueDestroy(Object o) => toDestroy.Add(o);

        static void FlushDestroy()
        {
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToList(); toDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            // A Transform is skipped silently; Unity also refuses to destroy a Transform
            // component, but it logs an error saying so.
            if (o is Transform) return;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform.children.ToList()) DestroyNow(ch.gameObject);
                foreach (var c in go.components.ToList()) if (!(c is Transform)) DestroyComponent(c, go.activeInHierarchy);
                go.transform._parent?.children.Remove(go.transform);
                go.destroyed = true; go.transform.destroyed = true;
                objects.Remove(go);
            }
            else if (o is Component c) { DestroyComponent(c, c.gameObject.activeInHierarchy); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.enabledCalled && active) { mb.enabledCalled = false; Call(mb, "OnDisable"); }
                Call(mb, "OnDestroy");
                StopCoroutines(mb, x => true);
                CancelInvokes(mb);
            }
            c.destroyed = true;
        }

        // ---------- Instantiate ----------
        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldStays)
        {
            // An asset is returned as it is, so the "copy" is the same instance and changes to it
            // reach the original. Unity's Instantiate of a ScriptableObject makes a new,
            // independent instance.
            if (original is ScriptableObject) return original;
            GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = null;
            Deferred(() =>
            {
                copy = CloneHierarchy(srcGo, map);
                foreach (var kv in map.ToList())
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
                if (parent != null) copy.transform.SetParent(parent, worldStays);
                else copy.sceneName = SceneManager.GetActiveScene().name;
                if (pos.HasValue) copy.transform.position = pos.Value;
                if (rot.HasValue) copy.transform.rotation = rot.Value;
                copy.name = srcGo.name + "(Clone)";
            });
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.SetActiveRaw(src.activeSelf);
            if (src.transform is RectTransform srt)
            {
                go.AddComponent(typeof(RectTransform));
                var rt = (RectTransform)go.transform;
                rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.anchoredPosition = srt.anchoredPosition;
                rt.sizeDelta = srt.sizeDelta; rt.offsetMin = srt.offsetMin; rt.pivot = srt.pivot;
            }
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go; map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go; go.components.Add(nc);
                InitSerialized(nc);
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledRaw(b.enabled);
                map[c] = nc;
            }
            foreach (var ch in src.transform.children)
            {
                var cc = CloneHierarchy(ch.gameObject, map);
                cc.transform._parent = go.transform; go.transform.children.Add(cc.transform);
            }
            foreach (var c in go.components) ComponentAdded(c);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
        internal static FieldInfo[] SerializedFields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component) && k != typeof(Object); k = k.BaseType)
                foreach (var fi in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute)) && (fi.IsPublic || fi.IsDefined(typeof(SerializeField))) && Copyable(fi.FieldType)) list.Add(fi);
            return fieldCache[t] = list.ToArray();
        }

        /// <summary>As Unity's serializer does: serialized strings, lists, arrays and events are never null.</summary>
        internal static void InitSerialized(Component c)
        {
            foreach (var f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null || f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                if (f.FieldType == typeof(string)) f.SetValue(c, "");
                else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (!f.FieldType.IsAbstract) f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
        }

        static bool Copyable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Unity.Netcode.NetworkVariableBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
            return t == typeof(AnimationCurve) || t == typeof(Gradient);
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                case Events.UnityEventBase e: return e.CloneRemapped(o => (Object)Remap(o, map));
                // Anything else is kept by reference. A [Serializable] class field, such an
                // element of a list or array, and object references inside a struct are shared
                // with, or left pointing at, the source. Unity's Instantiate gives the clone its
                // own copies and remaps references into the new hierarchy.
                default: return v;
            }
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        // ---------- Coroutines and timers ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
        }

        static bool Waiting(Coroutine co, bool endOfFrame)
        {
            switch (co.waitingOn)
            {
                case null: return endOfFrame;
                case WaitForEndOfFrame: return !endOfFrame;
                case WaitForSeconds: return Time.time < co.resumeAt - 1e-5f || endOfFrame;
                case Coroutine other: return !other.done || endOfFrame;
                case IEnumerator e: return endOfFrame;
                default: return endOfFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (co.waitingOn is CustomYieldInstruction cy && !endOfFrame)
                {
                    bool keep; try { keep = cy.keepWaiting; } catch (Exception e) { onScriptException(e); co.done = true; coroutines.Remove(co); continue; }
                    if (keep) continue;
                    co.waitingOn = null; Advance(co); continue;
                }
                if (co.waitingOn is CustomYieldInstruction) continue;
                if (Waiting(co, endOfFrame)) continue;
                Advance(co);
            }
        }

        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { onScriptException(e); co.done = true; coroutines.Remove(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                if (y is CustomYieldInstruction cy && !cy.keepWaiting) continue;
                co.waitingOn = y;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            co.done = true; coroutines.Remove(co);
        }

        internal static void Schedule(float delay, Action act, MonoBehaviour owner = null) => timers.Add((Time.time + delay, act, owner));
        internal static void CancelInvokes(MonoBehaviour owner) => timers.RemoveAll(t => t.owner == owner && owner != null);
        static void RunTimers()
        {
            foreach (var t in timers.Where(t => t.at <= Time.time + 1e-5f).ToList())
            {
                timers.Remove(t);
                if (t.owner != null && t.owner.destroyed) continue;
                Safe(t.act);
            }
        }

        internal static void LevelLoaded() { Time.levelLoadTime = Time.time; }
    }

    internal static class EngineExtensions
    {
        internal static void SetActiveRaw(this GameObject go, bool v) { if (go.activeSelf != v) { typeof(GameObject).GetField("_active", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(go, v); } }
        internal static void SetEnabledRaw(this Behaviour b, bool v) { typeof(Behaviour).GetField("_enabled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(b, v); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }
    public struct Scene
    {
        public string name { get; }
        public Scene(string n) { name = n; }
    }

    public static class SceneManager
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        static readonly Dictionary<string, Action> builders = new();
        static string active = "";
        static string pending;
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        /// <summary>Host side: raised after a scene was built, before sceneLoaded listeners run.</summary>
        public static event Action<string> hostSceneBuilt;

        /// <summary>Host side: the code that builds the named scene, as Unity's scene file would.</summary>
        public static void Register(string name, Action build) => builders[name] = build;
        internal static void ResetHost() { builders.Clear(); active = ""; pending = null; sceneLoaded = null; hostSceneBuilt = null; }

        public static Scene GetActiveScene() => new Scene(active);

        /// <summary>Loads at the end of this frame, destroying what DontDestroyOnLoad did not keep.</summary>
        public static void LoadScene(string name)
        {
            // Throws ArgumentException, where Unity's LoadScene only logs this error and returns,
            // so here the caller's code after the call does not run.
            if (!builders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            pending = name;
        }

        /// <summary>Host side: loads the scene right now (the first scene, or a test's setup).</summary>
        public static void LoadSceneNow(string name)
        {
            pending = null;
            foreach (var go in Engine.objects.ToList())
                if (go.transform.parent == null && !go.isTemplate && go.sceneName != DontDestroyScene) Engine.DestroyNow(go);
            active = name;
            Engine.LevelLoaded();
            Engine.Deferred(builders[name]);
            hostSceneBuilt?.Invoke(name);
            // Each listener runs on its own, so one that throws does not keep the others from hearing.
            foreach (var d in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
            {
                try { ((UnityEngine.Events.UnityAction<Scene, LoadSceneMode>)d)(new Scene(name), LoadSceneMode.Single); }
                catch (Exception e) { Engine.onScriptException(e); }
            }
        }

        internal static void ProcessPending() { if (pending != null) LoadSceneNow(pending); }
    }
}
