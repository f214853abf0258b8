// Stand-in for Unity's 2D physics (Physics2D, Rigidbody2D, Collider2D and its circle, box and edge kinds, DistanceJoint2D, Collision2D, ContactPoint2D): bodies move, overlaps are reported, nothing bounces.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    /// <summary>
    /// Each fixed step (after FixedUpdate): simulated bodies move (dynamic ones under gravity and forces), then the
    /// overlaps between active, enabled colliders are found and OnTrigger*2D / OnCollision*2D sent for those that
    /// begin, last or end. The transform is the body's position: scripts may move it freely.
    /// </summary>
    public static class Physics2D
    {
        private static readonly Vector2 s_DefaultGravity = new Vector2(0, -9.81f);
        public static Vector2 gravity { get; set; } = s_DefaultGravity;

        internal static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        internal static readonly List<DistanceJoint2D> s_Joints = new List<DistanceJoint2D>();
        private static readonly Dictionary<(int, int), Contact> s_Contacts = new Dictionary<(int, int), Contact>();

        private sealed class Contact { internal Collider2D a, b; internal bool trigger; }

        // A collider's world shape for one step.
        private sealed class Shape
        {
            internal Collider2D collider;
            internal Rigidbody2D body;
            internal int kind; // 0 static (no body or a Static one), 1 kinematic, 2 dynamic
            internal readonly List<Piece> pieces = new List<Piece>();
            internal Vector2 min, max;
        }

        // A convex piece: a point, a segment or a polygon, grown by a radius.
        internal struct Piece
        {
            internal Vector2[] v;
            internal float r;
            internal Piece(Vector2[] v, float r) { this.v = v; this.r = r; }
        }

        static Physics2D()
        {
            EngineLoop.s_OnFixedStep += Step;
            EngineLoop.s_OnReset += () =>
            {
                s_Bodies.Clear(); s_Colliders.Clear(); s_Joints.Clear(); s_Contacts.Clear();
                gravity = s_DefaultGravity;
            };
        }

        internal static void Add<T>(List<T> list, T item) { if (!list.Contains(item)) list.Add(item); }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var body in s_Bodies.ToArray())
                if (body && body.gameObject.activeInHierarchy) body.Move(dt);
            foreach (var joint in s_Joints.ToArray())
                if (joint && joint.isActiveAndEnabled) joint.Hold();
            FindContacts();
        }

        private static void FindContacts()
        {
            var shapes = new List<Shape>();
            var present = new HashSet<Collider2D>();
            foreach (var c in s_Colliders.ToArray())
            {
                if (!c || !c.isActiveAndEnabled) continue;
                Rigidbody2D body = c.attachedRigidbody;
                if (body != null && !body.simulated) continue;
                var s = new Shape { collider = c, body = body };
                s.kind = body == null || body.bodyType == RigidbodyType2D.Static ? 0 : body.bodyType == RigidbodyType2D.Kinematic ? 1 : 2;
                c.BuildPieces(s.pieces);
                if (s.pieces.Count == 0) continue;
                s.min = new Vector2(float.MaxValue, float.MaxValue); s.max = new Vector2(float.MinValue, float.MinValue);
                foreach (var p in s.pieces)
                    foreach (var v in p.v)
                    {
                        s.min = new Vector2(Math.Min(s.min.x, v.x - p.r), Math.Min(s.min.y, v.y - p.r));
                        s.max = new Vector2(Math.Max(s.max.x, v.x + p.r), Math.Max(s.max.y, v.y + p.r));
                    }
                shapes.Add(s);
                present.Add(c);
            }

            var messages = new List<Action>();
            var touching = new HashSet<(int, int)>();
            for (int i = 0; i < shapes.Count; i++)
                for (int j = i + 1; j < shapes.Count; j++)
                {
                    Shape a = shapes[i], b = shapes[j];
                    if (a.body != null && ReferenceEquals(a.body, b.body)) continue;
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    // As in Unity: triggers need a moving body on one side, contacts a dynamic one.
                    int kind = Math.Max(a.kind, b.kind);
                    if (trigger ? kind == 0 : kind < 2) continue;
                    if (a.collider is EdgeCollider2D && b.collider is EdgeCollider2D) continue;
                    if (a.max.x < b.min.x || b.max.x < a.min.x || a.max.y < b.min.y || b.max.y < a.min.y) continue;
                    if (!Overlap(a, b, out Vector2 point)) continue;

                    var key = Key(a.collider, b.collider);
                    touching.Add(key);
                    string phase = "Stay";
                    if (!s_Contacts.TryGetValue(key, out var contact) || contact.trigger != trigger)
                    {
                        s_Contacts[key] = new Contact { a = a.collider, b = b.collider, trigger = trigger };
                        phase = "Enter";
                    }
                    Shape sa = a, sb = b;
                    messages.Add(() => Report(sa.collider, sa.body, sb.collider, sb.body, trigger, phase, point, true));
                }
            // Ends: a pair whose colliders both still take part but no longer touch; a pair with a collider gone
            // (destroyed, inactive, disabled, or on a body no longer simulated) is dropped without a message.
            foreach (var pair in new List<KeyValuePair<(int, int), Contact>>(s_Contacts))
            {
                if (touching.Contains(pair.Key)) continue;
                s_Contacts.Remove(pair.Key);
                Contact c = pair.Value;
                if (!present.Contains(c.a) || !present.Contains(c.b)) continue;
                messages.Add(() => Report(c.a, c.a.attachedRigidbody, c.b, c.b.attachedRigidbody, c.trigger, "Exit", Vector2.zero, false));
            }
            foreach (var m in messages) m();
        }

        private static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        private static void Report(Collider2D a, Rigidbody2D ba, Collider2D b, Rigidbody2D bb, bool trigger, string phase, Vector2 point, bool hasContact)
        {
            if (!a || !b) return;
            if (trigger)
            {
                string name = "OnTrigger" + phase + "2D";
                Send(a, ba, name, b);
                if (a && b) Send(b, bb, name, a);
            }
            else
            {
                string name = "OnCollision" + phase + "2D";
                Send(a, ba, name, new Collision2D(b, a, bb, ba, hasContact, point));
                if (a && b) Send(b, bb, name, new Collision2D(a, b, ba, bb, hasContact, point));
            }
        }

        // As in Unity, to the collider's object and to its body's object when that is another one.
        private static void Send(Collider2D self, Rigidbody2D body, string name, object arg)
        {
            GameObject go = self.gameObject;
            EngineLoop.SendToAll(go, name, arg);
            if (body && body.gameObject != go) EngineLoop.SendToAll(body.gameObject, name, arg);
        }

        // ---------- geometry ----------

        private static bool Overlap(Shape a, Shape b, out Vector2 point)
        {
            foreach (var p in a.pieces)
                foreach (var q in b.pieces)
                    if (Overlap(p, q, out point)) return true;
            point = Vector2.zero;
            return false;
        }

        /// <summary>Whether two grown convex pieces overlap; the contact point lies in the overlap.</summary>
        internal static bool Overlap(Piece p, Piece q, out Vector2 point)
        {
            Vector2 cp = Centroid(p.v), cq = Centroid(q.v);
            if (CoresIntersect(p.v, q.v))
            {
                Vector2 sum = Vector2.zero; int n = 0;
                foreach (var v in p.v) if (Inside(v, q.v)) { sum += v; n++; }
                foreach (var v in q.v) if (Inside(v, p.v)) { sum += v; n++; }
                point = n > 0 ? sum / n : (cp + cq) / 2;
                return true;
            }
            float best = float.MaxValue;
            Vector2 bp = cp, bq = cq;
            foreach (var v in p.v) { Vector2 c = ClosestOn(q.v, v); float d = (v - c).sqrMagnitude; if (d < best) { best = d; bp = v; bq = c; } }
            foreach (var v in q.v) { Vector2 c = ClosestOn(p.v, v); float d = (v - c).sqrMagnitude; if (d < best) { best = d; bp = c; bq = v; } }
            float dist = (float)Math.Sqrt(best);
            if (dist > p.r + q.r) { point = Vector2.zero; return false; }
            Vector2 normal = dist > 1e-6f ? (bp - bq) / dist : (cp - cq).normalized;
            if (normal == Vector2.zero) normal = Vector2.up;
            point = ((bp - normal * p.r) + (bq + normal * q.r)) / 2;
            return true;
        }

        private static Vector2 Centroid(Vector2[] v)
        {
            Vector2 s = Vector2.zero;
            foreach (var x in v) s += x;
            return s / v.Length;
        }

        private static IEnumerable<Vector2> Axes(Vector2[] v)
        {
            if (v.Length == 2)
            {
                Vector2 d = (v[1] - v[0]).normalized;
                if (d == Vector2.zero) yield break;
                yield return d;
                yield return new Vector2(-d.y, d.x);
            }
            else if (v.Length > 2)
                for (int i = 0; i < v.Length; i++)
                {
                    Vector2 e = (v[(i + 1) % v.Length] - v[i]).normalized;
                    if (e != Vector2.zero) yield return new Vector2(-e.y, e.x);
                }
        }

        private static void Project(Vector2[] v, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue; max = float.MinValue;
            foreach (var x in v) { float d = Vector2.Dot(x, axis); if (d < min) min = d; if (d > max) max = d; }
        }

        // Separating axes between the cores; true when none separates (a point core, a circle's centre, projects to
        // one value: inside a polygon it overlaps each axis by 0).
        private static bool CoresIntersect(Vector2[] p, Vector2[] q)
        {
            bool any = false;
            foreach (var set in new[] { p, q })
                foreach (var axis in Axes(set))
                {
                    any = true;
                    Project(p, axis, out float pmin, out float pmax);
                    Project(q, axis, out float qmin, out float qmax);
                    if (Math.Min(pmax, qmax) < Math.Max(pmin, qmin)) return false;
                }
            return any;
        }

        private static bool Inside(Vector2 x, Vector2[] poly)
        {
            if (poly.Length < 3) return false;
            foreach (var axis in Axes(poly))
            {
                Project(poly, axis, out float min, out float max);
                float d = Vector2.Dot(x, axis);
                if (d < min || d > max) return false;
            }
            return true;
        }

        private static Vector2 ClosestOn(Vector2[] v, Vector2 x)
        {
            if (v.Length == 1) return v[0];
            Vector2 best = v[0];
            float bestD = float.MaxValue;
            int edges = v.Length == 2 ? 1 : v.Length;
            for (int i = 0; i < edges; i++)
            {
                Vector2 c = ClosestOnSegment(v[i], v[(i + 1) % v.Length], x);
                float d = (c - x).sqrMagnitude;
                if (d < bestD) { bestD = d; best = c; }
            }
            return best;
        }

        private static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 x)
        {
            Vector2 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector2.Dot(x - a, ab) / len);
        }
    }

    public class Rigidbody2D : Component, IEngineComponent
    {
        private Vector2 m_Velocity;
        private float m_AngularVelocity;
        private float m_GravityScale = 1f;
        private float m_Mass = 1f;
        private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        private bool m_Simulated = true;
        private bool m_Sleeping;
        private Vector2 m_Force;
        private bool m_HasMoveTarget;
        private Vector2 m_MoveTarget;
        private CollisionDetectionMode2D m_CollisionDetectionMode = CollisionDetectionMode2D.Discrete;

        public Vector2 velocity { get => m_Velocity; set { m_Velocity = value; if (value != Vector2.zero) m_Sleeping = false; } }
        /// <summary>Degrees per second, counter-clockwise.</summary>
        public float angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; if (value != 0) m_Sleeping = false; } }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set
            {
                m_BodyType = value;
                if (value == RigidbodyType2D.Static) { m_Velocity = Vector2.zero; m_AngularVelocity = 0; }
            }
        }
        /// <summary>A body that is not simulated does not move, and its colliders touch nothing.</summary>
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        public CollisionDetectionMode2D collisionDetectionMode { get => m_CollisionDetectionMode; set => m_CollisionDetectionMode = value; }

        /// <summary>The transform's position: setting it moves the object at once.</summary>
        public Vector2 position
        {
            get => transform.position;
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); m_Sleeping = false; }
        }

        /// <summary>Moves the body to the position in the next fixed step.</summary>
        public void MovePosition(Vector2 position) { m_MoveTarget = position; m_HasMoveTarget = true; m_Sleeping = false; }
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass; else m_Force += force;
            m_Sleeping = false;
        }
        public void Sleep() { m_Sleeping = true; m_Velocity = Vector2.zero; m_AngularVelocity = 0; m_Force = Vector2.zero; }
        public void WakeUp() => m_Sleeping = false;

        void IEngineComponent.OnActivate() => Physics2D.Add(Physics2D.s_Bodies, this);
        void IEngineComponent.OnDeactivate() => Physics2D.s_Bodies.Remove(this);

        internal void Move(float dt)
        {
            if (!m_Simulated || m_BodyType == RigidbodyType2D.Static || m_Sleeping) { m_HasMoveTarget = false; m_Force = Vector2.zero; return; }
            if (m_BodyType == RigidbodyType2D.Dynamic)
                m_Velocity += (Physics2D.gravity * m_GravityScale + m_Force / m_Mass) * dt;
            m_Force = Vector2.zero;
            Transform t = transform;
            Vector3 p = t.position;
            if (m_HasMoveTarget) { m_HasMoveTarget = false; t.position = new Vector3(m_MoveTarget.x, m_MoveTarget.y, p.z); }
            else if (m_Velocity != Vector2.zero) t.position = new Vector3(p.x + m_Velocity.x * dt, p.y + m_Velocity.y * dt, p.z);
            if (m_AngularVelocity != 0) t.Rotate(new Vector3(0, 0, m_AngularVelocity * dt), Space.World);
        }
    }

    public abstract class Collider2D : Behaviour, IEngineComponent
    {
        private bool m_IsTrigger;
        private Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        /// <summary>The centre of the shape in the object's local space.</summary>
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        /// <summary>The body on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => gameObject != null ? gameObject.GetComponentInParent<Rigidbody2D>() : null;

        void IEngineComponent.OnActivate() => Physics2D.Add(Physics2D.s_Colliders, this);
        void IEngineComponent.OnDeactivate() => Physics2D.s_Colliders.Remove(this);

        internal abstract void BuildPieces(List<Physics2D.Piece> pieces);
        internal Vector2 World(Vector2 local) => transform.TransformPoint(local + m_Offset);
        internal float Scale { get { Vector3 s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
    }

    public class CircleCollider2D : Collider2D
    {
        private float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override void BuildPieces(List<Physics2D.Piece> pieces) => pieces.Add(new Physics2D.Piece(new[] { World(Vector2.zero) }, m_Radius * Scale));
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override void BuildPieces(List<Physics2D.Piece> pieces)
        {
            float x = m_Size.x / 2, y = m_Size.y / 2;
            pieces.Add(new Physics2D.Piece(new[] { World(new Vector2(-x, -y)), World(new Vector2(x, -y)), World(new Vector2(x, y)), World(new Vector2(-x, y)) }, 0f));
        }
    }

    /// <summary>A chain of segments; each touches as a thin capsule of edgeRadius plus a small skin.</summary>
    public class EdgeCollider2D : Collider2D
    {
        private const float k_Skin = 0.01f;
        private Vector2[] m_Points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        private float m_EdgeRadius;

        public float edgeRadius { get => m_EdgeRadius; set => m_EdgeRadius = Math.Max(0, value); }
        public bool SetPoints(List<Vector2> list)
        {
            if (list == null || list.Count < 2) return false;
            m_Points = list.ToArray();
            return true;
        }

        internal override void BuildPieces(List<Physics2D.Piece> pieces)
        {
            float r = m_EdgeRadius * Scale + k_Skin;
            Vector2 prev = World(m_Points[0]);
            for (int i = 1; i < m_Points.Length; i++)
            {
                Vector2 next = World(m_Points[i]);
                pieces.Add(new Physics2D.Piece(new[] { prev, next }, r));
                prev = next;
            }
        }
    }

    /// <summary>
    /// Keeps the connected body at 'distance' from this object, which stays put (a rod from a fixed
    /// point: the body swings as a pendulum). Nothing holds the body once the joint's object is
    /// inactive or the joint disabled.
    /// </summary>
    public class DistanceJoint2D : Behaviour, IEngineComponent
    {
        private Rigidbody2D m_ConnectedBody;
        private float m_Distance = 1f;

        public Rigidbody2D connectedBody { get => m_ConnectedBody; set => m_ConnectedBody = value; }
        public float distance { get => m_Distance; set => m_Distance = Math.Max(0.005f, value); }

        void IEngineComponent.OnActivate() => Physics2D.Add(Physics2D.s_Joints, this);
        void IEngineComponent.OnDeactivate() => Physics2D.s_Joints.Remove(this);

        internal void Hold()
        {
            Rigidbody2D own = GetComponent<Rigidbody2D>();
            Rigidbody2D body = m_ConnectedBody;
            if (!body || !body.gameObject.activeInHierarchy || !body.simulated || own && !own.simulated) return;
            Vector2 anchor = transform.position;
            Vector2 d = body.position - anchor;
            float length = d.magnitude;
            if (length < 1e-6f) return;
            Vector2 n = d / length;
            body.position = anchor + n * m_Distance;
            body.velocity -= n * Vector2.Dot(body.velocity, n);
        }
    }

    public struct ContactPoint2D
    {
        internal Vector2 m_Point;
        public Vector2 point => m_Point;
    }

    /// <summary>What an object hears about a contact: 'collider' is the other one, 'otherCollider' its own.</summary>
    public class Collision2D
    {
        private readonly ContactPoint2D[] m_Contacts;

        internal Collision2D(Collider2D collider, Collider2D own, Rigidbody2D body, Rigidbody2D ownBody, bool hasContact, Vector2 point)
        {
            this.collider = collider; otherCollider = own; rigidbody = body; otherRigidbody = ownBody;
            Vector2 v = body ? body.velocity : Vector2.zero, ov = ownBody ? ownBody.velocity : Vector2.zero;
            relativeVelocity = v - ov;
            m_Contacts = hasContact
                ? new[] { new ContactPoint2D { m_Point = point } }
                : Array.Empty<ContactPoint2D>();
        }

        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
        public Rigidbody2D rigidbody { get; }
        public Rigidbody2D otherRigidbody { get; }
        /// <summary>The other body's velocity relative to this one's.</summary>
        public Vector2 relativeVelocity { get; }
        public ContactPoint2D GetContact(int index) => m_Contacts[index];
    }
}
