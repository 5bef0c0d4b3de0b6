// Stand-in for the game engine's physics: Rigidbody, sphere Colliders, gravity over a flat ground at y = 0, and queries (plain stand-in).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    /// <summary>A body moved by velocity and gravity. Its position is its own, synced with the transform at
    /// each physics step; whichever of the two was written last wins.</summary>
    public partial class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;
        internal Vector3 bodyPos, syncedPos;

        internal override void OnAttached() { bodyPos = syncedPos = transform.position; }

        /// <summary>The body's own position; a transform moved since the last sync wins.</summary>
        public Vector3 position
        {
            get => transform.position != syncedPos ? transform.position : bodyPos;
            set { bodyPos = value; syncedPos = transform.position; }
        }
        public Vector3 worldCenterOfMass => position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: velocity += force / m * dt; break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force / m; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        internal float BottomOffset()
        {
            // lowest collider bottom relative to the body's own position, or NaN without colliders
            float best = float.NaN;
            var tp = transform.position;
            foreach (var c in GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.attachedRigidbody != this) continue;
                float off = c.transform.position.y - tp.y - c.WorldRadius;
                if (float.IsNaN(best) || off < best) best = off;
            }
            return best;
        }
    }

    /// <summary>Every collider is a sphere at its transform (radius scaled by the largest scale axis).</summary>
    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public float radius = 0.5f;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parentField)
                {
                    var r = t.gameObject.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }
        internal Vector3 WorldCenter => transform.position;


        internal bool Queryable => enabled && !destroyed && gameObject != null && !gameObject.asset && gameObject.activeInHierarchy;
    }


    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        /// <summary>
        /// Unity's default gravity is (0, -9.81, 0), while this stub starts at -20 on y, and
        /// ResetState sets it back to that value.
        /// </summary>
        public static Vector3 gravity { get; set; } = new Vector3(0f, -20f, 0f);
        static readonly bool[,] ignore = new bool[32, 32];

        internal static void ResetState()
        {
            Array.Clear(ignore, 0, ignore.Length);
            gravity = new Vector3(0f, -20f, 0f);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignoreCollision = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            ignore[layer1, layer2] = ignore[layer2, layer1] = ignoreCollision;
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
            layer1 >= 0 && layer1 < 32 && layer2 >= 0 && layer2 < 32 && ignore[layer1, layer2];

        /// <summary>One physics step: integrate velocity (gravity, drag), rest colliders on the ground at y = 0,
        /// write positions back to transforms (parents first, so every body keeps its own position).
        /// Kinematic bodies follow their transforms unless their position was set.</summary>
        internal static void Simulate(float dt)
        {
            var bodies = Engine.Bodies.Where(b => !b.destroyed && b.gameObject.activeInHierarchy).ToList();
            var write = new HashSet<Rigidbody>();
            foreach (var b in bodies)
            {
                var tp = b.transform.position;
                bool moved = tp != b.syncedPos;
                if (moved) b.bodyPos = tp;
                if (!b.isKinematic || (!moved && b.bodyPos != b.syncedPos)) write.Add(b);
            }
            foreach (var b in bodies)
            {
                if (b.isKinematic) continue;
                var v = b.velocity;
                if (b.useGravity) v += gravity * dt;
                if (b.drag > 0f) v *= 1f / (1f + b.drag * dt);
                var p = b.bodyPos + v * dt;
                float bottom = b.BottomOffset();
                // In this stub a body stops only at the flat ground at y = 0, and never collides
                // with other bodies or colliders as it would in Unity.
                if (!float.IsNaN(bottom) && p.y + bottom < 0f)
                {
                    p.y = -bottom;
                    if (v.y < 0f) v.y = 0f;
                }
                b.velocity = v;
                b.bodyPos = p;
            }
            foreach (var b in bodies.OrderBy(Depth)) if (write.Contains(b)) b.transform.position = b.bodyPos;
            foreach (var b in bodies) b.bodyPos = b.syncedPos = b.transform.position;
        }

        static int Depth(Rigidbody b) { int d = 0; for (var t = b.transform.parentField; t != null; t = t.parentField) d++; return d; }

        static bool Wanted(Collider c, int mask) => c.Queryable && (mask & (1 << (c.gameObject.layer & 31))) != 0;

        internal static bool HitSphere(Collider c, Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            dir = dir.normalized;
            if (dir.sqrMagnitude < 1e-10f) return false;
            var center = c.WorldCenter; float r = c.WorldRadius;
            var oc = origin - center;
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;                 // starting inside: not hit, as the engine does
            float b = Vector3.Dot(oc, dir);
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            var point = origin + dir * t;
            hit = new RaycastHit { point = point, distance = t, collider = c, normal = r > 0f ? (point - center) / r : -dir };
            return true;
        }

        /// <summary>Every sphere the ray enters within maxDistance, nearest first (triggers too).</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Engine.Colliders.ToArray())
                if (Wanted(c, layerMask) && HitSphere(c, origin, direction, maxDistance, out var h)) hits.Add(h);
            // This stub sorts hits nearest first, while Unity's RaycastAll gives no guarantee
            // about their order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers)
        {
            var all = RaycastAll(origin, direction, maxDistance, layerMask);
            hitInfo = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        /// <summary>Colliders of active objects whose sphere touches the given sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var l = new List<Collider>();
            foreach (var c in Engine.Colliders.ToArray())
            {
                if (!Wanted(c, layerMask)) continue;
                float r = radius + c.WorldRadius;
                if ((c.WorldCenter - position).sqrMagnitude <= r * r) l.Add(c);
            }
            return l.ToArray();
        }
    }
}
