// Stand-in for the Unity engine (not the engine itself): plain physics with a flat floor at y = 0,
// overlap tests that raise the trigger and collision messages, raycasts, and a straight-line
// NavMeshAgent. There is no real physics solver.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public bool isKinematic, useGravity = true, freezeRotation;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        /// <summary>
        /// Unity applies added force during the next physics step, but this stub changes velocity
        /// at once. Force and Acceleration scale by Time.fixedDeltaTime, and Force and Impulse
        /// divide by mass.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * Time.fixedDeltaTime / mass; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    /// <summary>Every shape is a vertical segment with a radius (sphere, capsule) or an axis-aligned box.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual bool IsBox { get { return false; } }
        internal virtual void Segment(out Vector3 low, out float height, out float radius) { low = transform.position; height = 0; radius = 0; }
        internal virtual void Box(out Vector3 min, out Vector3 max) { min = max = transform.position; }
        internal float Bottom
        {
            get
            {
                Vector3 low, min, max; float h, r;
                if (IsBox) { Box(out min, out max); return min.y; }
                Segment(out low, out h, out r);
                return low.y - r;
            }
        }
        /// <summary>The distance from this shape to a vertical segment with a radius; 0 or less is an overlap.</summary>
        internal float Distance(Vector3 low, float height, float radius)
        {
            Vector3 min, max, l; float h, r;
            if (IsBox)
            {
                Box(out min, out max);
                float dx = Math.Max(Math.Max(min.x - low.x, low.x - max.x), 0);
                float dz = Math.Max(Math.Max(min.z - low.z, low.z - max.z), 0);
                float dy = Math.Max(Math.Max(min.y - (low.y + height), low.y - max.y), 0);
                return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz) - radius;
            }
            Segment(out l, out h, out r);
            float gap = Math.Max(Math.Max(l.y - (low.y + height), low.y - (l.y + h)), 0);
            float hx = l.x - low.x, hz = l.z - low.z;
            return (float)Math.Sqrt(hx * hx + hz * hz + gap * gap) - r - radius;
        }
        internal bool Overlaps(Collider other)
        {
            Vector3 low, min, max; float h, r;
            if (!other.IsBox) { other.Segment(out low, out h, out r); return Distance(low, h, r) <= 0; }
            other.Box(out min, out max);
            if (!IsBox) { Segment(out low, out h, out r); return other.Distance(low, h, r) <= 0; }
            Vector3 a, b;
            Box(out a, out b);
            return a.x <= max.x && b.x >= min.x && a.y <= max.y && b.y >= min.y && a.z <= max.z && b.z >= min.z;
        }
        /// <summary>The distance along the ray to the shape, stepping by the distance left; a ray that starts inside finds nothing.</summary>
        internal float Cast(Ray ray, float maxDistance)
        {
            const float step = 0.01f;
            if (Distance(ray.origin, 0, 0) <= 0) return -1;
            for (float t = 0; t <= maxDistance; )
            {
                float d = Distance(ray.GetPoint(t), 0, 0);
                if (d <= 0.001f) return t;
                t += Math.Max(d, step);
            }
            return -1;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override void Segment(out Vector3 low, out float height, out float r)
        {
            Vector3 s = transform.lossyScale;
            low = transform.TransformPoint(center);
            height = 0;
            r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override bool IsBox { get { return true; } }
        internal override void Box(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center), h = Vector3.Scale(size, transform.lossyScale) / 2;
            h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
            min = c - h;
            max = c + h;
        }
    }

    /// <summary>A vertical capsule that Move moves, stopping at the floor.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public Vector3 velocity { get; private set; }
        internal override void Segment(out Vector3 low, out float h, out float r)
        {
            Vector3 c = transform.TransformPoint(center);
            r = radius;
            h = Math.Max(height - 2 * radius, 0);
            low = c - Vector3.up * (h / 2);
        }
        /// <summary>
        /// Unity's CharacterController slides against every solid collider, but Move here checks
        /// only the floor at y = 0. The capsule passes through every other collider and is lifted
        /// back up once its bottom is within 0.0001 of the floor or below it.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 from = transform.position;
            transform.position = from + motion;
            CollisionFlags flags = CollisionFlags.None;
            float bottom = Bottom;
            if (bottom <= 0.0001f)
            {
                transform.position -= Vector3.up * bottom;
                flags = CollisionFlags.CollidedBelow;
            }
            velocity = Time.deltaTime > 0 ? (transform.position - from) / Time.deltaTime : Vector3.zero;
            return flags;
        }
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public class ControllerColliderHit
    {
        public Vector3 moveDirection;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        private static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();
        internal static void Reset() { touching.Clear(); }

        private static List<Collider> Colliders()
        {
            return Engine.Components().OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
        }
        private static Component Body(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                Component b = (Component)t.GetComponent<Rigidbody>() ?? t.GetComponent<CharacterController>();
                if (b != null) return b;
            }
            return null;
        }

        /// <summary>One fixed step: rigidbodies fall and slide on the floor, then overlaps raise their messages.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.Components().OfType<Rigidbody>().Where(r => !r.isKinematic && r.gameObject.activeInHierarchy).ToList())
            {
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.position += rb.velocity * dt;
                Collider c = rb.GetComponent<Collider>();
                float bottom = c != null ? c.Bottom : rb.position.y;
                if (bottom < 0)
                {
                    rb.position -= Vector3.up * bottom;
                    float friction = Math.Max(0, 1 - 4 * dt);
                    rb.velocity = new Vector3(rb.velocity.x * friction, Math.Max(rb.velocity.y, 0), rb.velocity.z * friction);
                }
            }
            List<Collider> all = Colliders();
            HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    Component ba = Body(a), bb = Body(b);
                    if (ba == bb) continue;
                    if (a.isTrigger && b.isTrigger && !(ba is Rigidbody) && !(bb is Rigidbody)) continue;
                    if (!a.isTrigger && !b.isTrigger && !Dynamic(ba) && !Dynamic(bb)) continue;
                    // Solid pairs are only reported here and never pushed apart, so colliding
                    // bodies pass into each other. Unity's solver separates them.
                    if (a.Overlaps(b)) now.Add(Tuple.Create(a, b));
                }
            foreach (Tuple<Collider, Collider> p in now) Notify(p, touching.Contains(p) ? "Stay" : "Enter");
            foreach (Tuple<Collider, Collider> p in touching)
                if (!now.Contains(p) && p.Item1 && p.Item2) Notify(p, "Exit");
            touching = now;
        }
        private static bool Dynamic(Component body) { return body is Rigidbody && !((Rigidbody)body).isKinematic; }

        private static void Notify(Tuple<Collider, Collider> pair, string phase)
        {
            Collider a = pair.Item1, b = pair.Item2;
            bool trigger = a.isTrigger || b.isTrigger;
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            if (a) Engine.Send(a.gameObject, message, trigger ? (object)b : new Collision { collider = b }, true, SendMessageOptions.DontRequireReceiver);
            if (b) Engine.Send(b.gameObject, message, trigger ? (object)a : new Collision { collider = a }, true, SendMessageOptions.DontRequireReceiver);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // The cast length is capped at 1000, a limit that Unity's Raycast does not have.
                float t = c.Cast(ray, Math.Min(distance, 1000));
                if (t < 0 || t >= best) continue;
                best = t;
                hitInfo = new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t) };
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders().Where(c => c.Distance(position, 0, radius) <= 0).ToArray();
        }
    }

    /// <summary>Moves straight toward its destination at speed on the ground plane, facing its way.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120, acceleration = 8;
        private Vector3 destination;
        private bool hasPath, stopped;
        public Vector3 velocity { get; private set; }

        private Vector3 ToGo { get { Vector3 d = destination - transform.position; d.y = 0; return d; } }
        public float remainingDistance { get { return hasPath ? ToGo.magnitude : 0; } }
        public Vector3 nextPosition { get { return transform.position + Vector3.MoveTowards(Vector3.zero, ToGo, speed * Time.fixedDeltaTime); } }
        /// <summary>
        /// SetDestination always returns true here, whereas Unity returns false when the path
        /// request fails.
        /// </summary>
        public bool SetDestination(Vector3 target) { destination = target; hasPath = true; return true; }
        public void Stop() { Stop(false); }
        public void Stop(bool stopUpdates) { stopped = true; velocity = Vector3.zero; }
        public void Resume() { stopped = false; }
        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }

        /// <summary>
        /// Tick ignores acceleration and angularSpeed: the agent moves at full speed from its first
        /// step, faces its way at once and heads straight for the destination. Unity's agent
        /// follows a NavMesh path around obstacles.
        /// </summary>
        internal void Tick(float dt)
        {
            velocity = Vector3.zero;
            if (!enabled || stopped || !hasPath || dt <= 0) return;
            Vector3 to = ToGo;
            if (to.sqrMagnitude < 1e-8f) return;
            Vector3 step = Vector3.MoveTowards(Vector3.zero, to, speed * dt);
            transform.position += step;
            transform.rotation = Quaternion.LookRotation(to);
            velocity = step / dt;
        }
    }
}
