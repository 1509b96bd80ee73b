// Stand-in for Unity's physics and particles, written for this project: box and sphere colliders
// for ray and overlap queries and trigger messages; rigid bodies fall under gravity and move by
// their velocity until a solid collider stops them (no bounce, slide, friction or rotation).
// Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        /// <summary>Both modes change the velocity at once (every body has a mass of 1).</summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;

        /// <summary>Does nothing: bodies do not turn here.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode) { }
    }

    public abstract class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal abstract bool Contains(Vector3 p);
        /// <summary>Distance from p to the nearest point of the shape (0 inside).</summary>
        internal abstract float Distance(Vector3 p);
        internal abstract bool Hit(Vector3 origin, Vector3 dir, out float distance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal Vector3 Min => transform.TransformPoint(center) - Half;
        internal Vector3 Max => transform.TransformPoint(center) + Half;
        Vector3 Half { get { Vector3 s = Vector3.Scale(size, transform.lossyScale) / 2; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
        internal override bool Contains(Vector3 p) => Distance(p) <= 0;
        internal override float Distance(Vector3 p)
        {
            Vector3 min = Min, max = Max;
            float dx = Math.Max(Math.Max(min.x - p.x, p.x - max.x), 0), dy = Math.Max(Math.Max(min.y - p.y, p.y - max.y), 0), dz = Math.Max(Math.Max(min.z - p.z, p.z - max.z), 0);
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
        internal override bool Hit(Vector3 o, Vector3 d, out float distance)
        {
            float tMin = 0, tMax = float.MaxValue;
            Vector3 min = Min, max = Max;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-8f) { if (os[i] < mins[i] || os[i] > maxs[i]) { distance = 0; return false; } continue; }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2)); tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            distance = tMin;
            return tMin <= tMax;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal Vector3 Center => transform.TransformPoint(center);
        internal float Radius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override bool Contains(Vector3 p) => (p - Center).magnitude <= Radius;
        internal override float Distance(Vector3 p) => Math.Max((p - Center).magnitude - Radius, 0);
        internal override bool Hit(Vector3 o, Vector3 d, out float distance)
        {
            Vector3 m = o - Center;
            float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - Radius * Radius, disc = b * b - c;
            distance = disc < 0 ? 0 : -b - (float)Math.Sqrt(disc);
            return disc >= 0 && distance >= 0;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> All(int layerMask = -1) => Engine.LiveObjects().Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
            .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);

        /// <summary>The nearest collider along the ray; a collider that contains the origin is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            foreach (Collider c in All())
            {
                if (c.isTrigger || c.Contains(origin) || !c.Hit(origin, direction, out float d) || d > best) continue;
                best = d;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
            All(layerMask).Where(c => c.Distance(position) <= radius).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;

        /// <summary>Each fixed step: bodies move, then trigger enter and exit messages, then particle bursts.</summary>
        internal static void Step()
        {
            var colliders = All().ToList();
            Move(colliders);
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
                foreach (Collider other in colliders)
                    if (other != trigger && other.gameObject != trigger.gameObject && Overlaps(trigger, other)) now.Add((trigger, other));
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList()) { Notify(a, b, "OnTriggerEnter"); Notify(b, a, "OnTriggerEnter"); }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p)).ToList()) { Notify(a, b, "OnTriggerExit"); Notify(b, a, "OnTriggerExit"); }
            touching = now;
            foreach (ParticleSystem ps in Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<ParticleSystem>()).ToList())
                ps.Burst();
        }

        /// <summary>
        /// Each body falls under gravity and moves by its velocity. A move that would take one of its
        /// colliders into a solid collider of another object, which it did not overlap before, does not
        /// happen and the velocity becomes zero.
        /// </summary>
        static void Move(List<Collider> colliders)
        {
            foreach (Rigidbody body in Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
            {
                body.velocity += gravity * Time.fixedDeltaTime;
                var own = colliders.Where(c => c.attachedRigidbody == body).ToList();
                var solid = colliders.Where(c => !c.isTrigger && c.attachedRigidbody != body).ToList();
                var before = solid.Where(s => own.Any(o => Overlaps(o, s, 1e-3f))).ToList();
                Vector3 from = body.transform.position;
                body.transform.position = from + body.velocity * Time.fixedDeltaTime;
                if (!solid.Any(s => !before.Contains(s) && own.Any(o => Overlaps(o, s, 1e-3f)))) continue;
                body.transform.position = from;
                body.velocity = Vector3.zero;
            }
        }

        /// <summary>Whether the shapes overlap by more than depth (touching counts with depth 0).</summary>
        static bool Overlaps(Collider a, Collider b, float depth = 0)
        {
            if (a is SphereCollider sa) return b.Distance(sa.Center) <= sa.Radius - depth;
            if (b is SphereCollider sb) return a.Distance(sb.Center) <= sb.Radius - depth;
            BoxCollider ba = (BoxCollider)a, bb = (BoxCollider)b;
            return ba.Min.x + depth <= bb.Max.x && bb.Min.x + depth <= ba.Max.x && ba.Min.y + depth <= bb.Max.y && bb.Min.y + depth <= ba.Max.y
                && ba.Min.z + depth <= bb.Max.z && bb.Min.z + depth <= ba.Max.z;
        }

        static void Notify(Collider self, Collider other, string message)
        {
            if (self.destroyed || other.destroyed) return;
            Engine.SendToObject(self.gameObject, message, other);
            GameObject body = self.attachedRigidbody?.gameObject;
            if (body != null && body != self.gameObject) Engine.SendToObject(body, message, other);
        }

        internal static void Reset() => touching.Clear();
    }

    /// <summary>
    /// Play() that starts it calls OnParticleCollision once for each collider within collisionRadius
    /// (set by the host), at the next physics step; it plays for a second.
    /// </summary>
    public class ParticleSystem : Component
    {
        public float collisionRadius = 1f;
        float playingUntil = -1;
        bool pending;
        public bool isPlaying => Time.time < playingUntil;

        public void Play()
        {
            if (isPlaying) return;
            playingUntil = Time.time + 1;
            pending = true;
        }

        internal void Burst()
        {
            if (!pending) return;
            pending = false;
            foreach (Collider c in Physics.OverlapSphere(transform.position, collisionRadius))
                if (c.gameObject != gameObject && !c.destroyed) Engine.SendToObject(gameObject, "OnParticleCollision", c.gameObject);
        }
    }
}
