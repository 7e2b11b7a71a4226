// Stand-in for Unity's events and UI (UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems)
// and TextMesh Pro (TMPro): UnityEvent with 0-3 arguments and inspector-style persistent listeners,
// buttons, toggles, images, texts, scroll rects, input fields and dropdowns, kept as state that the
// host side clicks, types into and reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// Each UnityEvent Invoke first calls the persistent listeners by reflection, then the added
    /// delegates whose target object is still alive; Button, Toggle and TMP_InputField turn
    /// host-side clicks, sets and typing into those events.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);
    public delegate void UnityAction<T0, T1, T2>(T0 a, T1 b, T2 c);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new();
        readonly List<(Object target, string method)> persistent = new();

        /// <summary>Host side: a listener set in the inspector; Instantiate points it at the copy.</summary>
        public void AddPersistentListener(Object target, string method) => persistent.Add((target, method));

        internal UnityEventBase CloneRemapped(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var p in persistent) copy.persistent.Add((remap(p.target), p.method));
            return copy;
        }

        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(Delegate d) { int i = listeners.FindLastIndex(x => x.Equals(d)); if (i >= 0) listeners.RemoveAt(i); }
        public void RemoveAllListeners() => listeners.Clear();
        /// <summary>As in Unity, a listener whose target object was destroyed is not called.</summary>
        protected List<Delegate> Live() => listeners.Where(d => d.Target is not Object o || o).ToList();

        protected void Fire(params object[] args)
        {
            foreach (var p in persistent.ToList())
            {
                if (!p.target) continue;
                var m = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == p.method && x.GetParameters().Length == args.Length)
                    ?? p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First(x => x.Name == p.method && x.GetParameters().Length == 0);
                try { m.Invoke(p.target, m.GetParameters().Length == 0 ? null : args); }
                catch (TargetInvocationException e) { Engine.onScriptException(e.InnerException); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction a) => Add(a);
        public void RemoveListener(UnityAction a) => Remove(a);
        public void Invoke() { Fire(); foreach (UnityAction a in Live()) a(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> a) => Add(a);
        public void RemoveListener(UnityAction<T0> a) => Remove(a);
        public void Invoke(T0 x) { Fire(x); foreach (UnityAction<T0> a in Live()) a(x); }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> a) => Add(a);
        public void RemoveListener(UnityAction<T0, T1> a) => Remove(a);
        public void Invoke(T0 x, T1 y) { Fire(x, y); foreach (UnityAction<T0, T1> a in Live()) a(x, y); }
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> a) => Add(a);
        public void RemoveListener(UnityAction<T0, T1, T2> a) => Remove(a);
        public void Invoke(T0 x, T1 y, T2 z) { Fire(x, y, z); foreach (UnityAction<T0, T1, T2> a in Live()) a(x, y, z); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
        public PointerEventData(EventSystem es = null) { }
    }
    public class EventSystem : MonoBehaviour { }
    public class UIBehaviour : MonoBehaviour { }
    public interface IEventSystemHandler { }
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData e); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData e); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData e); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData e); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData e); }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color = Color.white;
        Material _material;
        public virtual Material material { get => _material ??= new Material("UIDefault"); set => _material = value; }
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic { public Sprite sprite; }
    public class Text : MaskableGraphic { public string text = ""; }

    public class Selectable : EventSystems.UIBehaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new();
        /// <summary>Host side: a click, as the event system would send it.</summary>
        public void Click() { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new();
        [SerializeField] bool m_IsOn;
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool v) => m_IsOn = v;
    }

    public class ScrollRect : EventSystems.UIBehaviour
    {
        public RectTransform content;
        public float scrollSensitivity = 1;
        /// <summary>
        /// A plain field here; Unity's ScrollRect derives it from where the content sits and moves
        /// the content when it is set.
        /// </summary>
        public float verticalNormalizedPosition = 1;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic { public string text = ""; }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new();
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public void SetTextWithoutNotify(string v) => m_Text = v ?? "";
        /// <summary>Host side: the user typed this and left the field.</summary>
        public void TypeAndEndEdit(string v) { text = v; onEndEdit.Invoke(m_Text); }
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        [Serializable] public class OptionData { public string text; public OptionData(string t) { text = t; } }
        public List<OptionData> options = new();
        [SerializeField] int m_Value;
        public int value
        {
            get => m_Value;
            set => m_Value = options.Count == 0 ? value : Math.Clamp(value, 0, options.Count - 1);
        }
        public void SetValueWithoutNotify(int v) => m_Value = v;
    }
}
