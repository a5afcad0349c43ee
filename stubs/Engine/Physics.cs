// Stand-in for the Unity engine (UnityEngine, UnityEngine.AI): axis-aligned box, sphere and
// upright capsule colliders (their centres turn with the object), Rigidbody moved on each fixed
// step (gravity, velocity, pushed out of solid colliders), trigger messages, ray, sphere and
// overlap queries, and the navigation stand-in (NavMesh.SamplePosition on the tops of solid
// colliders, NavMeshAgent walking straight).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A collider's shape in world space: an axis-aligned box, or an upright segment from
    /// (x, y0, z) to (x, y1, z) grown by a radius (a sphere when y0 == y1).
    /// </summary>
    internal struct Shape
    {
        internal bool box;
        internal Vector3 min, max;
        internal float x, z, y0, y1, r;

        internal static Shape Box(Vector3 center, Vector3 size)
        {
            var half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) / 2;
            return new Shape { box = true, min = center - half, max = center + half };
        }

        internal static Shape Capsule(Vector3 center, float halfSegment, float radius)
        {
            return new Shape { x = center.x, z = center.z, y0 = center.y - halfSegment, y1 = center.y + halfSegment, r = radius };
        }

        internal Shape Grow(float d)
        {
            var s = this;
            if (box)
            {
                s.min -= Vector3.one * d;
                s.max += Vector3.one * d;
            }
            else
            {
                s.r += d;
            }
            return s;
        }

        static float Gap(float v, float lo, float hi) { return v < lo ? lo - v : v > hi ? v - hi : 0; }
        static float IntervalGap(float a0, float a1, float b0, float b1) { return Math.Max(0, Math.Max(a0 - b1, b0 - a1)); }

        internal float Distance(Vector3 p)
        {
            if (box)
            {
                return new Vector3(Gap(p.x, min.x, max.x), Gap(p.y, min.y, max.y), Gap(p.z, min.z, max.z)).magnitude;
            }
            return Math.Max(0, new Vector3(p.x - x, Gap(p.y, y0, y1), p.z - z).magnitude - r);
        }

        internal bool Contains(Vector3 p)
        {
            if (box)
            {
                return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
            }
            return new Vector3(p.x - x, Gap(p.y, y0, y1), p.z - z).sqrMagnitude < r * r;
        }

        /// <summary>Gap between two shapes (0 when they touch or overlap).</summary>
        internal static float Between(Shape a, Shape b)
        {
            if (a.box && b.box)
            {
                return new Vector3(IntervalGap(a.min.x, a.max.x, b.min.x, b.max.x), IntervalGap(a.min.y, a.max.y, b.min.y, b.max.y),
                    IntervalGap(a.min.z, a.max.z, b.min.z, b.max.z)).magnitude;
            }
            if (a.box)
            {
                return Between(b, a);
            }
            if (b.box)
            {
                return Math.Max(0, new Vector3(Gap(a.x, b.min.x, b.max.x), IntervalGap(a.y0, a.y1, b.min.y, b.max.y), Gap(a.z, b.min.z, b.max.z)).magnitude - a.r);
            }
            return Math.Max(0, new Vector3(a.x - b.x, IntervalGap(a.y0, a.y1, b.y0, b.y1), a.z - b.z).magnitude - a.r - b.r);
        }

        Vector3 BoxMin { get { return box ? min : new Vector3(x - r, y0 - r, z - r); } }
        Vector3 BoxMax { get { return box ? max : new Vector3(x + r, y1 + r, z + r); } }

        /// <summary>The shortest move that takes shape m out of shape f (zero when apart).</summary>
        internal static Vector3 PushOut(Shape m, Shape f)
        {
            if (!m.box)
            {
                Vector3 p, q;
                float reach = m.r;
                if (f.box)
                {
                    q = new Vector3(Mathf.Clamp(m.x, f.min.x, f.max.x), 0, Mathf.Clamp(m.z, f.min.z, f.max.z));
                    ClosestY(m.y0, m.y1, f.min.y, f.max.y, out p.y, out q.y);
                }
                else
                {
                    q = new Vector3(f.x, 0, f.z);
                    ClosestY(m.y0, m.y1, f.y0, f.y1, out p.y, out q.y);
                    reach += f.r;
                }
                p.x = m.x;
                p.z = m.z;
                Vector3 d = p - q;
                float dist = d.magnitude;
                if (dist >= reach)
                {
                    return Vector3.zero;
                }
                if (dist > 1e-5f)
                {
                    return d / dist * (reach - dist);
                }
                if (!f.box)
                {
                    return Vector3.up * reach;
                }
            }
            else if (!f.box)
            {
                return -PushOut(f, m);
            }
            Vector3 mn = m.BoxMin, mx = m.BoxMax, fn = f.BoxMin, fx = f.BoxMax;
            float[] push = { fx.x - mn.x, fn.x - mx.x, fx.y - mn.y, fn.y - mx.y, fx.z - mn.z, fn.z - mx.z };
            int best = -1;
            for (int i = 0; i < 6; i++)
            {
                if (push[i & ~1] <= 0 || push[i | 1] >= 0)
                {
                    return Vector3.zero;
                }
                if (best < 0 || Math.Abs(push[i]) < Math.Abs(push[best]))
                {
                    best = i;
                }
            }
            var v = Vector3.zero;
            if (best < 2) v.x = push[best]; else if (best < 4) v.y = push[best]; else v.z = push[best];
            return v;
        }

        static void ClosestY(float a0, float a1, float b0, float b1, out float pa, out float pb)
        {
            if (a1 < b0)
            {
                pa = a1;
                pb = b0;
            }
            else if (a0 > b1)
            {
                pa = a0;
                pb = b1;
            }
            else
            {
                pa = pb = (Math.Max(a0, b0) + Math.Min(a1, b1)) / 2;
            }
        }

        /// <summary>First hit of a ray on the surface, from outside.</summary>
        internal bool Raycast(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal)
        {
            t = float.MaxValue;
            normal = Vector3.zero;
            if (box)
            {
                float tmin = 0, tmax = maxDistance;
                int axis = -1;
                float sign = 0;
                for (int i = 0; i < 3; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                    if (Math.Abs(di) < 1e-9f)
                    {
                        if (oi < lo || oi > hi)
                        {
                            return false;
                        }
                        continue;
                    }
                    float t1 = (lo - oi) / di, t2 = (hi - oi) / di, s = -1;
                    if (t1 > t2)
                    {
                        float tmp = t1; t1 = t2; t2 = tmp; s = 1;
                    }
                    if (t1 > tmin)
                    {
                        tmin = t1;
                        axis = i;
                        sign = s;
                    }
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax)
                    {
                        return false;
                    }
                }
                if (axis < 0)
                {
                    return false;
                }
                t = tmin;
                normal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
                return true;
            }
            float a = d.x * d.x + d.z * d.z;
            if (a > 1e-9f)
            {
                float ox = o.x - x, oz = o.z - z;
                float b = ox * d.x + oz * d.z, c = ox * ox + oz * oz - r * r, disc = b * b - a * c;
                if (disc >= 0)
                {
                    float tc = (-b - (float)Math.Sqrt(disc)) / a;
                    float y = o.y + d.y * tc;
                    if (tc >= 0 && y >= y0 && y <= y1)
                    {
                        t = tc;
                        normal = new Vector3(o.x + d.x * tc - x, 0, o.z + d.z * tc - z).normalized;
                    }
                }
            }
            SphereHit(o, d, new Vector3(x, y0, z), ref t, ref normal);
            SphereHit(o, d, new Vector3(x, y1, z), ref t, ref normal);
            return t <= maxDistance;
        }

        void SphereHit(Vector3 o, Vector3 d, Vector3 c, ref float t, ref Vector3 normal)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0)
            {
                return;
            }
            float ts = -b - (float)Math.Sqrt(disc);
            if (ts >= 0 && ts < t)
            {
                t = ts;
                normal = (o + d * ts - c).normalized;
            }
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        internal bool Live { get { return m_Enabled && !destroyed && gameObject.activeInHierarchy; } }

        internal virtual Shape WorldShape { get { return Shape.Box(transform.position, Vector3.zero); } }

        internal override void OnWake() { Physics.colliders.Add(this); }
        internal override void OnGone() { Physics.colliders.Remove(this); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>The centre turns with the object; the box stays axis-aligned, grown to hold its turned footprint.</summary>
        internal override Shape WorldShape
        {
            get
            {
                float yaw = transform.eulerAngles.y * Mathf.Deg2Rad, c = Math.Abs((float)Math.Cos(yaw)), s = Math.Abs((float)Math.Sin(yaw));
                return Shape.Box(transform.TransformPoint(center), new Vector3(c * size.x + s * size.z, size.y, s * size.x + c * size.z));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Shape WorldShape { get { return Shape.Capsule(transform.TransformPoint(center), 0, radius); } }
    }

    /// <summary>Always upright.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        internal override Shape WorldShape
        {
            get { return Shape.Capsule(transform.TransformPoint(center), Math.Max(0, height / 2 - radius), radius); }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// Sets the transform at once; Unity's MovePosition instead moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; }

        internal override void OnWake() { Physics.bodies.Add(this); }
        internal override void OnGone() { Physics.bodies.Remove(this); }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static bool InMask(Collider c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Cast(origin, direction, 0, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, 0, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Cast(ray.origin, ray.direction, 0, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, 0, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>A raycast against shapes grown by the radius, ignoring those the sphere starts in.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, radius, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>The nearest hit among live colliders in the mask (triggers too), ignoring those that hold the origin.</summary>
        static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = float.MaxValue;
            foreach (var c in colliders)
            {
                if (!c.Live || !InMask(c, layerMask))
                {
                    continue;
                }
                var shape = c.WorldShape.Grow(radius);
                float t;
                Vector3 n;
                if (shape.Contains(origin) || !shape.Raycast(origin, d, maxDistance, out t, out n) || t >= best)
                {
                    continue;
                }
                best = t;
                hitInfo = new RaycastHit { point = origin + d * t - n * radius, normal = n, distance = t, collider = c };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Every live collider in the mask that touches the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var list = new List<Collider>();
            foreach (var c in colliders)
            {
                if (c.Live && InMask(c, layerMask) && c.WorldShape.Distance(position) <= radius)
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        /// <summary>One fixed step: bodies fall, move and are pushed out of solid colliders; then the trigger messages.</summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in bodies.ToArray())
            {
                if (rb.destroyed || rb.isKinematic || !rb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (rb.useGravity)
                {
                    rb.velocity += gravity * dt;
                }
                rb.transform.position += rb.velocity * dt;
                foreach (var own in rb.GetComponentsInChildren<Collider>())
                {
                    if (own.isTrigger || !own.Live || own.attachedRigidbody != rb)
                    {
                        continue;
                    }
                    foreach (var other in colliders.ToArray())
                    {
                        if (other.isTrigger || !other.Live || other.attachedRigidbody == rb)
                        {
                            continue;
                        }
                        Vector3 push = Shape.PushOut(own.WorldShape, other.WorldShape);
                        if (push.sqrMagnitude > 1e-12f)
                        {
                            // The body is pushed clear with no OnCollisionEnter, OnCollisionStay
                            // or OnCollisionExit message; Unity sends those for contacts between
                            // solid colliders.
                            rb.transform.position += push;
                            Vector3 n = push.normalized;
                            float into = Vector3.Dot(rb.velocity, n);
                            if (into < 0)
                            {
                                rb.velocity -= n * into;
                            }
                        }
                    }
                }
            }
            Triggers();
        }

        /// <summary>
        /// A trigger and a solid collider (either side with a Rigidbody, not the same one) that start
        /// touching get OnTriggerEnter, and OnTriggerExit when they stop: sent to the scripts on the
        /// trigger's object and on the other collider's Rigidbody object, or its own object. A
        /// destroyed or switched-off collider drops out with no Exit.
        /// </summary>
        static void Triggers()
        {
            var now = new HashSet<(Collider, Collider)>();
            foreach (var trigger in colliders.ToArray())
            {
                if (!trigger.isTrigger || !trigger.Live)
                {
                    continue;
                }
                var trb = trigger.attachedRigidbody;
                var tshape = trigger.WorldShape;
                foreach (var other in colliders.ToArray())
                {
                    if (other.isTrigger || !other.Live)
                    {
                        continue;
                    }
                    var orb = other.attachedRigidbody;
                    if ((trb == null && orb == null) || (trb != null && trb == orb) || Shape.Between(tshape, other.WorldShape) > 1e-4f)
                    {
                        continue;
                    }
                    now.Add((trigger, other));
                }
            }
            // Only Enter and Exit messages are sent here; Unity also sends OnTriggerStay on every
            // physics step while a pair keeps touching.
            foreach (var pair in now)
            {
                if (!touching.Contains(pair))
                {
                    Send(pair, "OnTriggerEnter");
                }
            }
            foreach (var pair in touching)
            {
                if (!now.Contains(pair) && pair.Item1.Live && pair.Item2.Live)
                {
                    Send(pair, "OnTriggerExit");
                }
            }
            touching = now;
        }

        static void Send((Collider, Collider) pair, string message)
        {
            var trigger = pair.Item1;
            var other = pair.Item2;
            Lifecycle.SendToObject(trigger.gameObject, message, other);
            var rb = other.attachedRigidbody;
            Lifecycle.SendToObject(rb != null ? rb.gameObject : other.gameObject, message, trigger);
        }

        internal static void Clear()
        {
            colliders.Clear();
            bodies.Clear();
            touching.Clear();
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public static class NavMesh
    {
        /// <summary>The top of the solid collider under the point, within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // areaMask is never read, so every solid top counts; Unity only samples NavMesh areas
            // whose bits are set in the mask.
            hit = new NavMeshHit();
            var from = sourcePosition + Vector3.up * maxDistance;
            foreach (var h in Ground(from, 2 * maxDistance))
            {
                float dist = (h - sourcePosition).magnitude;
                if (dist <= maxDistance)
                {
                    hit = new NavMeshHit { position = h, distance = dist, hit = true };
                    return true;
                }
            }
            return false;
        }

        static IEnumerable<Vector3> Ground(Vector3 from, float length)
        {
            RaycastHit rh;
            while (length > 0 && Physics.Raycast(from, Vector3.down, out rh, length, Physics.AllLayers))
            {
                if (!rh.collider.isTrigger)
                {
                    yield return rh.point;
                }
                from = rh.point + Vector3.down * 0.01f;
                length -= rh.distance + 0.01f;
            }
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;

        Vector3 destination;
        bool hasDestination;
        Vector3 lastVelocity;

        public Vector3 velocity { get { return enabled ? lastVelocity : Vector3.zero; } }

        /// <summary>Along the ground: the agent walks on the level it stands on.</summary>
        public float remainingDistance
        {
            get { return hasDestination ? Vector3.ProjectOnPlane(destination - transform.position, Vector3.up).magnitude : 0; }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasDestination = true;
            // Always returns true and plans no path, so the agent later walks in a straight line;
            // Unity's SetDestination returns false when the request fails.
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasDestination = false;
            // Always returns true; Unity's Warp returns false when the position cannot be placed
            // on the NavMesh.
            return true;
        }

        /// <summary>Each frame: straight to the destination over the ground at speed, facing the way, until within stoppingDistance.</summary>
        internal void Step(float dt)
        {
            lastVelocity = Vector3.zero;
            if (!hasDestination || dt <= 0)
            {
                return;
            }
            Vector3 to = Vector3.ProjectOnPlane(destination - transform.position, Vector3.up);
            float dist = to.magnitude;
            if (dist <= stoppingDistance || dist < 1e-4f)
            {
                return;
            }
            // It ends just inside stoppingDistance, so remainingDistance then reads within it despite rounding.
            float step = Math.Min(speed * dt, dist - stoppingDistance * 0.999f);
            Vector3 dir = to / dist;
            transform.position += dir * step;
            lastVelocity = dir * (step / dt);
            // The agent faces the new heading at once and moves at full speed from its first step;
            // Unity's agent speeds up by its acceleration and turns at its angularSpeed.
            transform.rotation = Quaternion.LookRotation(dir);
        }
    }
}
