// Stand-in for Farseer Physics (not served by any registry here): bodies, fixtures and the world that steps them.
// Written from the game's calls: circles and boxes, gravity, impulses, friction, sensors, contact events.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    public class Fixture
    {
        internal Fixture(Body body, Shape shape, float density, object userData)
        {
            Body = body;
            Shape = shape;
            Density = density;
            UserData = userData;
            Friction = 0.2f;
        }

        public Body Body { get; private set; }
        public Shape Shape { get; private set; }
        public float Density { get; private set; }
        public object UserData { get; set; }
        public float Friction { get; set; }
        public bool IsSensor { get; set; }

        public event OnCollisionEventHandler OnCollision;
        public event OnSeparationEventHandler OnSeparation;

        internal bool RaiseCollision(Fixture other, Contact contact)
        {
            bool keep = true;
            if (OnCollision != null)
                foreach (OnCollisionEventHandler handler in OnCollision.GetInvocationList())
                    keep &= handler(this, other, contact);
            return keep & Body.RaiseCollision(this, other, contact);
        }

        internal void RaiseSeparation(Fixture other)
        {
            if (OnSeparation != null)
                OnSeparation(this, other);
            Body.RaiseSeparation(this, other);
        }
    }

    public class Body
    {
        private static int counter;
        private readonly HashSet<Body> ignored = new HashSet<Body>();
        private BodyType bodyType = BodyType.Static;
        private bool fixedRotation;
        private float? mass;

        internal readonly int Id = ++counter;
        internal readonly World World;
        internal readonly List<Fixture> Fixtures = new List<Fixture>();
        internal readonly List<Joint> Joints = new List<Joint>();

        public Body(World world)
        {
            World = world;
            Enabled = true;
            Awake = true;
            world.Bodies.Add(this);
        }

        public BodyType BodyType
        {
            get { return bodyType; }
            // Here setting Kinematic also zeroes the velocities, and the world never moves
            // kinematic bodies; in Farseer only Static zeroes them, and kinematic bodies move by
            // their velocity.
            set { bodyType = value; if (value != BodyType.Dynamic) ResetDynamics(); }
        }

        public bool IsStatic
        {
            get { return bodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 LinearVelocity { get; set; }
        public float AngularVelocity { get; set; }
        public object UserData { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Awake is only stored in this stub and the world steps the body either way, whereas
        /// Farseer does not simulate a sleeping body.
        /// </summary>
        public bool Awake { get; set; }

        public bool FixedRotation
        {
            get { return fixedRotation; }
            set { fixedRotation = value; if (value) AngularVelocity = 0; }
        }

        public bool IsSensor
        {
            set { foreach (Fixture f in Fixtures) f.IsSensor = value; }
        }

        /// <summary>Density times area of the fixtures, unless set.</summary>
        public float Mass
        {
            get
            {
                if (mass.HasValue)
                    return mass.Value;
                float m = 0;
                foreach (Fixture f in Fixtures) m += f.Density * f.Shape.Area;
                return m;
            }
            set { mass = value; }
        }

        internal float InvMass
        {
            get { float m = Mass; return bodyType == BodyType.Dynamic && m > 0 ? 1f / m : 0f; }
        }

        internal float InvInertia
        {
            get
            {
                if (bodyType != BodyType.Dynamic || fixedRotation)
                    return 0f;
                float total = Mass, area = 0, inertia = 0;
                foreach (Fixture f in Fixtures) area += f.Shape.Area;
                foreach (Fixture f in Fixtures) inertia += f.Shape.Inertia(area > 0 ? total * f.Shape.Area / area : 0);
                return inertia > 0 ? 1f / inertia : 0f;
            }
        }

        public event OnCollisionEventHandler OnCollision;
        public event OnSeparationEventHandler OnSeparation;

        internal bool RaiseCollision(Fixture own, Fixture other, Contact contact)
        {
            bool keep = true;
            if (OnCollision != null)
                foreach (OnCollisionEventHandler handler in OnCollision.GetInvocationList())
                    keep &= handler(own, other, contact);
            return keep;
        }

        internal void RaiseSeparation(Fixture own, Fixture other)
        {
            if (OnSeparation != null)
                OnSeparation(own, other);
        }

        public void IgnoreCollisionWith(Body other)
        {
            ignored.Add(other);
            other.ignored.Add(this);
        }

        internal bool CollidesWith(Body other)
        {
            if (other == this || ignored.Contains(other))
                return false;
            foreach (Joint j in Joints)
                if (!j.CollideConnected && (j.BodyA == other || j.BodyB == other))
                    return false;
            return true;
        }

        public void SetTransform(Vector2 position, float rotation)
        {
            Position = position;
            Rotation = rotation;
        }

        /// <summary>
        /// Here this does the same as SetTransform; in Farseer, SetTransform also looks for new
        /// contacts at once.
        /// </summary>
        public void SetTransformIgnoreContacts(ref Vector2 position, float angle)
        {
            SetTransform(position, angle);
        }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
            AngularVelocity = 0;
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            LinearVelocity += impulse * InvMass;
        }

        /// <summary>Applies the impulse at a point given relative to the body.</summary>
        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            ApplyLinearImpulse(impulse);
            // This stub takes the point in the body's own frame and turns it by Rotation, and it
            // leaves Awake as it is; Farseer takes a world point and wakes the body.
            AngularVelocity += InvInertia * Math2.Cross(Math2.Rotate(point, Rotation), impulse);
        }

        internal Vector2 WorldPoint(Vector2 local)
        {
            return Position + Math2.Rotate(local, Rotation);
        }

        internal Vector2 VelocityAt(Vector2 r)
        {
            return LinearVelocity + Math2.Cross(AngularVelocity, r);
        }

        internal void ApplyImpulseAt(Vector2 impulse, Vector2 r)
        {
            LinearVelocity += impulse * InvMass;
            AngularVelocity += InvInertia * Math2.Cross(r, impulse);
        }
    }

    internal static class Math2
    {
        public static float Cross(Vector2 a, Vector2 b) { return a.X * b.Y - a.Y * b.X; }
        public static Vector2 Cross(float w, Vector2 r) { return new Vector2(-w * r.Y, w * r.X); }

        public static Vector2 Rotate(Vector2 v, float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }
    }
}
