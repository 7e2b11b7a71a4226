// Stand-in for Unity's physics (UnityEngine): box and capsule colliders as world-space
// boxes, rigidbodies whose velocity moves them each fixed step until a static solid collider stops
// them, overlap and ray queries with layer masks, and trigger/collision messages when colliders
// start or stop overlapping. No dynamics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Install hooks Step onto the engine's fixed step; each Step moves the bodies that are not
    /// fully frozen axis by axis, bisecting back to contact when blocked, then compares padded box
    /// overlaps with the set kept from the last step to send Enter and Exit messages, while the
    /// queries read the same axis-aligned bounds.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints { FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public RigidbodyConstraints constraints;
    }

    public abstract class Collider : Component
    {
        [SerializeField] bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        protected abstract Vector3 LocalHalf { get; }
        protected abstract Vector3 LocalCenter { get; }
        /// <summary>World-space box (rotation ignored, as an axis-aligned bound).</summary>
        internal (Vector3 min, Vector3 max) Bounds
        {
            get
            {
                var c = transform.TransformPoint(LocalCenter);
                var s = transform.lossyScale;
                var h = new Vector3(MathF.Abs(LocalHalf.x * s.x), MathF.Abs(LocalHalf.y * s.y), MathF.Abs(LocalHalf.z * s.z));
                return (c - h, c + h);
            }
        }
        internal bool Live => _enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one, center;
        protected override Vector3 LocalHalf => size / 2;
        protected override Vector3 LocalCenter => center;
    }
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2; public Vector3 center;
        /// <summary>
        /// The capsule is always taken along local Y and treated as a box; Unity's CapsuleCollider
        /// also has a direction setting for X or Z.
        /// </summary>
        protected override Vector3 LocalHalf => new(radius, MathF.Max(height / 2, radius), radius);
        protected override Vector3 LocalCenter => center;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform => collider ? collider.transform : null;
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> touching = new();
        static readonly HashSet<(Collider, Collider)> ignored = new();
        static bool hooked;

        internal static void ResetHost() { touching.Clear(); ignored.Clear(); hooked = false; }

        /// <summary>Host side: hooks the physics step into the frame loop (the start calls this once).</summary>
        public static void Install()
        {
            if (hooked) return;
            hooked = true;
            Engine.OnFixedStep += Step;
        }

        static IEnumerable<Collider> All(int mask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.Live && ((1 << c.gameObject.layer) & mask) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b, float pad = 0) =>
            a.min.x < b.max.x + pad && a.max.x > b.min.x - pad && a.min.y < b.max.y + pad && a.max.y > b.min.y - pad && a.min.z < b.max.z + pad && a.max.z > b.min.z - pad;

        /// <summary>Touching counts as contact for the enter and exit messages.</summary>
        const float ContactPad = 0.02f;

        static bool Solid(Collider c) => c.Live && !c.isTrigger;

        /// <summary>How far two boxes overlap on their least overlapping axis.</summary>
        static float Depth((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            MathF.Min(MathF.Min(MathF.Min(a.max.x, b.max.x) - MathF.Max(a.min.x, b.min.x), MathF.Min(a.max.y, b.max.y) - MathF.Max(a.min.y, b.min.y)),
                MathF.Min(a.max.z, b.max.z) - MathF.Max(a.min.z, b.min.z));

        /// <summary>Whether the move takes the body's solid colliders into, or further into, a static solid collider.</summary>
        static bool Blocked(Rigidbody rb, Vector3 move, List<Collider> statics)
        {
            foreach (var own in rb.GetComponentsInChildren<Collider>().Where(Solid))
            {
                var now = own.Bounds;
                var before = (min: now.min - move, max: now.max - move);
                // The swept box keeps a fast body from passing through a thin collider in one step.
                var swept = (new Vector3(MathF.Min(now.min.x, before.min.x), MathF.Min(now.min.y, before.min.y), MathF.Min(now.min.z, before.min.z)),
                             new Vector3(MathF.Max(now.max.x, before.max.x), MathF.Max(now.max.y, before.max.y), MathF.Max(now.max.z, before.max.z)));
                foreach (var other in statics)
                {
                    if (ignored.Contains((own, other))) continue;
                    var b = other.Bounds;
                    if (Overlap(swept, b) && (!Overlap(before, b) || Depth(now, b) > Depth(before, b))) return true;
                }
            }
            return false;
        }

        static float SqDist(Vector3 p, (Vector3 min, Vector3 max) b)
        {
            float d = 0;
            for (int i = 0; i < 3; i++)
            {
                float v = i == 0 ? p.x : i == 1 ? p.y : p.z, lo = i == 0 ? b.min.x : i == 1 ? b.min.y : b.min.z, hi = i == 0 ? b.max.x : i == 1 ? b.max.y : b.max.z;
                if (v < lo) d += (lo - v) * (lo - v); else if (v > hi) d += (v - hi) * (v - hi);
            }
            return d;
        }

        public static Collider[] OverlapSphere(Vector3 p, float r, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            All(mask, q).Where(c => SqDist(p, c.Bounds) <= r * r).ToArray();
        public static bool CheckSphere(Vector3 p, float r, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => OverlapSphere(p, r, mask, q).Length > 0;
        /// <summary>
        /// The rotation argument is ignored here, so the box stays axis-aligned; Unity's CheckBox
        /// turns the box by it.
        /// </summary>
        public static bool CheckBox(Vector3 c, Vector3 half, Quaternion rot, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            All(mask, q).Any(x => Overlap((c - half, c + half), x.Bounds, 1e-4f));

        static bool RayBox(Vector3 o, Vector3 d, (Vector3 min, Vector3 max) b, out float t)
        {
            float tmin = 0, tmax = float.MaxValue; t = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? b.min.x : i == 1 ? b.min.y : b.min.z, hi = i == 0 ? b.max.x : i == 1 ? b.max.y : b.max.z;
                if (MathF.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = MathF.Max(tmin, t1); tmax = MathF.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            // A ray that starts inside a box hits it at distance zero here, while Unity's raycasts
            // do not report colliders that contain the ray's origin.
            t = tmin; return true;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 dir, float maxDistance = float.MaxValue, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            dir = dir.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in All(mask, q))
                if (RayBox(origin, dir, c.Bounds, out float t) && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = t, point = origin + dir * t });
            // Hits come sorted nearest first here; Unity gives RaycastAll results in no set order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.MaxValue, int mask = ~0) => RaycastAll(ray.origin, ray.direction, maxDistance, mask);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 dir, RaycastHit[] results, float maxDistance = float.MaxValue, int mask = ~0)
        {
            var all = RaycastAll(origin, dir, maxDistance, mask);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        /// <summary>One fixed step: bodies move by their velocity, then overlaps are compared with the last step.</summary>
        static void Step()
        {
            // Bodies move axis by axis and stop where they would enter, or go further into, a static solid collider.
            var statics = Object.FindObjectsOfType<Collider>().Where(c => Solid(c) && c.attachedRigidbody == null).ToList();
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if ((rb.constraints & RigidbodyConstraints.FreezePosition) == RigidbodyConstraints.FreezePosition) continue;
                var step = rb.velocity * Time.fixedDeltaTime;
                foreach (var axis in new[] { new Vector3(step.x, 0, 0), new Vector3(0, step.y, 0), new Vector3(0, 0, step.z) })
                {
                    if (axis == Vector3.zero) continue;
                    var start = rb.transform.position;
                    rb.transform.position = start + axis;
                    if (!Blocked(rb, axis, statics)) continue;
                    // Blocked: the body goes as far as it can, up to contact.
                    float lo = 0, hi = 1;
                    for (int i = 0; i < 12; i++)
                    {
                        float mid = (lo + hi) / 2;
                        rb.transform.position = start + axis * mid;
                        if (Blocked(rb, axis * mid, statics)) hi = mid; else lo = mid;
                    }
                    rb.transform.position = start + axis * lo;
                }
            }

            var cols = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var a = cols[i]; var b = cols[j];
                    if (a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    if (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (Overlap(a.Bounds, b.Bounds, ContactPad)) now.Add((a, b));
                }
            foreach (var p in now.Where(p => !touching.Contains(p)).ToList()) Message(p, "Enter");
            foreach (var p in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToList()) Message(p, "Exit");
            touching.Clear(); touching.UnionWith(now);
        }

        static void Message((Collider a, Collider b) p, string phase)
        {
            bool trigger = p.a.isTrigger || p.b.isTrigger;
            if (!trigger && ignored.Contains((p.a, p.b))) return;
            Send(p.a, p.b, trigger, phase);
            Send(p.b, p.a, trigger, phase);
        }

        static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
            {
                if (trigger) Engine.SendMessage(go, "OnTrigger" + phase, other);
                else Engine.SendMessage(go, "OnCollision" + phase, new Collision { collider = other });
            }
        }
    }
}
