// Stand-in for Unity's physics: colliders, Rigidbody, LayerMask, RaycastHit and Physics queries against collider bounds (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Collider : Component
    {
        [NonSerialized] internal bool registered;
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        [NonSerialized] private long _stamp = -1;
        [NonSerialized] private Vector3 _center;
        [NonSerialized] private Vector3 _size;
        [NonSerialized] private Bounds _bounds;

        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        public virtual Bounds bounds => Box(Vector3.zero, Vector3.one);

        internal Bounds Box(Vector3 center, Vector3 size)
        {
            var stamp = transform.WorldStamp();
            if (stamp != _stamp || !center.Equals(_center) || !size.Equals(_size))
            {
                _bounds = Physics.WorldBounds(transform, center, size);
                _stamp = stamp;
                _center = center;
                _size = size;
            }
            return _bounds;
        }

        internal bool Active => !destroyed && _enabled && !(go is null) && go.inScene && go.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => Box(center, size);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        public override Bounds bounds
        {
            get
            {
                var s = Vector3.one * (radius * 2f);
                s[direction] = Math.Max(height, radius * 2f);
                return Box(center, s);
            }
        }
    }

    /// <summary>
    /// Rigidbody has no members in this stub, unlike Unity, where it carries mass and velocity and
    /// takes part in the physics simulation.
    /// </summary>
    public class Rigidbody : Component
    {
    }

    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] Names = new string[32];

        static LayerMask()
        {
            Names[0] = "Default";
            Names[1] = "TransparentFX";
            Names[2] = "Ignore Raycast";
            Names[4] = "Water";
            Names[5] = "UI";
        }

        public int m_Mask;

        /// <summary>
        /// In this stub only int converts implicitly to LayerMask, unlike Unity, which also
        /// converts a LayerMask back to int and exposes a value property.
        /// </summary>
        public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };

        public static int NameToLayer(string layerName)
        {
            var i = Array.IndexOf(Names, layerName);
            if (i >= 0 || string.IsNullOrEmpty(layerName))
            {
                return i;
            }
            if (layerName.StartsWith("Layer", StringComparison.Ordinal) && int.TryParse(layerName.Substring(5), out var n) && n >= 0 && n < 32)
            {
                return n;
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            var m = 0;
            foreach (var n in layerNames)
            {
                var l = NameToLayer(n);
                if (l >= 0)
                {
                    m |= 1 << l;
                }
            }
            return m;
        }

    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>
    /// This stub has only UseGlobal and Collide, with Collide equal to 1, unlike Unity, which also
    /// has Ignore as 1 and gives Collide the value 2.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Collide,
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static bool queriesHitTriggers { get; set; } = true;

        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            var e = size * 0.5f;
            var first = true;
            var b = new Bounds();
            for (var i = 0; i < 8; i++)
            {
                var corner = center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                var p = t != null ? t.TransformPoint(corner) : corner;
                if (first)
                {
                    b = new Bounds(p, Vector3.zero);
                    first = false;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
            return b;
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            var triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var all = Engine.AllColliders;
            var list = new List<Collider>();
            for (var i = 0; i < all.Count; i++)
            {
                var c = all[i];
                if ((triggers || !c.isTrigger) && c.Active && (layerMask & (1 << c.go.layer)) != 0)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        /// <summary>
        /// In this stub a ray is tested only against the collider's world axis-aligned bounds,
        /// unlike Unity, which tests the collider's true shape. A sphere cast here widens those
        /// bounds by the radius on each side. The normal is taken from the box face nearest the hit
        /// point.
        /// </summary>
        internal static bool HitCollider(Collider c, Ray ray, float maxDistance, float radius, out RaycastHit hit)
        {
            hit = default;
            var b = c.bounds;
            if (radius > 0)
            {
                b.Expand(radius * 2f);
            }
            if (!b.IntersectRay(ray, out var dist) || dist <= 0f || dist > maxDistance)
            {
                return false;
            }
            var p = ray.GetPoint(dist);
            var n = Vector3.zero;
            Vector3 mn = b.min, mx = b.max;
            var best = float.MaxValue;
            for (var i = 0; i < 3; i++)
            {
                var dl = Math.Abs(p[i] - mn[i]);
                var dh = Math.Abs(p[i] - mx[i]);
                if (dl < best)
                {
                    best = dl;
                    n = Vector3.zero;
                    n[i] = -1;
                }
                if (dh < best)
                {
                    best = dh;
                    n = Vector3.zero;
                    n[i] = 1;
                }
            }
            hit = new RaycastHit { point = radius > 0 ? p - n * radius : p, normal = n, distance = dist, collider = c };
            return true;
        }

        private static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, q))
            {
                if (HitCollider(c, ray, maxDistance, radius, out var h))
                {
                    hits.Add(h);
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(ray, 0f, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, q);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => First(Cast(new Ray(origin, direction), radius, maxDistance, layerMask, q), out hitInfo);

        private static bool First(RaycastHit[] hits, out RaycastHit hit)
        {
            hit = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        /// <summary>
        /// A rotated query box is replaced here by its axis-aligned bounds, and each collider is
        /// tested only by its bounds. Unity instead tests the oriented box against the real
        /// collider shapes, so this stub can report overlaps that Unity would not.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var box = orientation.w == 0 && orientation.x == 0 && orientation.y == 0 && orientation.z == 0
                ? new Bounds(center, halfExtents * 2f)
                : WorldBoundsRotated(center, halfExtents, orientation);
            return Candidates(layerMask, q).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        private static Bounds WorldBoundsRotated(Vector3 center, Vector3 half, Quaternion rot)
        {
            var b = new Bounds(center, Vector3.zero);
            for (var i = 0; i < 8; i++)
            {
                b.Encapsulate(center + rot * new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z));
            }
            return b;
        }
    }
}
