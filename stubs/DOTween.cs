// Stand-in for DOTween (DG.Tweening): DOFade on an AudioSource, DOFloat on a Material, DOScale on a
// Transform, SetEase, onComplete, DOKill and WaitForCompletion, advanced by the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InCubic, OutCubic, OutBounce, OutExpo }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        /// <summary>
        /// A new tween eases linearly until SetEase is called in this stub, while DOTween's default
        /// ease is OutQuad unless its defaults are changed.
        /// </summary>
        internal Ease ease = Ease.Linear;
        public TweenCallback onComplete;
        public bool IsComplete { get; private set; }
        internal bool killed;
        protected abstract void Apply(float t);
        internal void Tick(float dt)
        {
            elapsed += dt;
            float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            Apply(Eased(t));
            if (t >= 1) { IsComplete = true; onComplete?.Invoke(); }
        }
        float Eased(float t) => ease switch
        {
            Ease.InCubic => t * t * t,
            Ease.OutCubic => 1 - MathF.Pow(1 - t, 3),
            Ease.OutExpo => t >= 1 ? 1 : 1 - MathF.Pow(2, -10 * t),
            Ease.OutBounce => Bounce(t),
            _ => t,
        };
        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5 / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
        public void Kill(bool complete = false) { if (complete && !IsComplete) Tick(duration); killed = true; }
    }

    public class Tweener : Tween
    {
        readonly Action<float> setter;
        internal Tweener(object target, float duration, Action<float> setter) { this.target = target; this.duration = duration; this.setter = setter; DOTween.Add(this); }
        protected override void Apply(float t) => setter(t);
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new();
        static bool hooked;
        internal static void Add(Tween t)
        {
            if (!hooked) { hooked = true; Engine.OnFrame += Update; }
            tweens.Add(t);
        }
        static void Update()
        {
            foreach (var t in tweens.ToList())
            {
                if (t.killed || t.IsComplete) { tweens.Remove(t); continue; }
                t.Tick(Time.deltaTime);
                if (t.IsComplete) tweens.Remove(t);
            }
        }
        internal static int Kill(object target, bool complete)
        {
            var list = tweens.Where(t => t.target == target).ToList();
            foreach (var t in list) { t.Kill(complete); tweens.Remove(t); }
            return list.Count;
        }
        internal static void KillAllHost() { tweens.Clear(); hooked = false; }
    }

    public static class TweenExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        /// <summary>Waits in a coroutine until the tween has completed or was killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitUntil(() => t.IsComplete || t.killed);

        public static Tweener DOFade(this AudioSource s, float end, float duration)
        {
            // The start volume is read when the tween is created. DOTween reads a tween's start
            // value only when the tween starts playing, so a volume change made between creation
            // and the first frame is kept here but overwritten by DOTween.
            float start = s.volume;
            return new Tweener(s, duration, k => s.volume = start + (end - start) * k);
        }
        public static Tweener DOFloat(this Material m, float end, string property, float duration)
        {
            float start = m.GetFloat(property);
            return new Tweener(m, duration, k => m.SetFloat(property, start + (end - start) * k));
        }
        public static Tweener DOScale(this Transform tr, Vector3 end, float duration)
        {
            var start = tr.localScale;
            return new Tweener(tr, duration, k => { if (tr) tr.localScale = start + (end - start) * k; });
        }
        public static int DOKill(this Component c, bool complete = false) => DOTween.Kill(c, complete);
    }
}
