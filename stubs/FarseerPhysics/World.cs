// Stand-in for Farseer Physics (not served by any registry here): the world that steps the bodies.
// Each step: find touching fixtures (raising OnCollision/OnSeparation), apply gravity, solve joints and
// contacts with sequential impulses (no bounce, friction from both fixtures; each touching pair starts from its
// last impulses, as Farseer's warm starting does, so that a body at rest stops), move, push overlaps apart.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class World
    {
        private const int SubSteps = 4;
        private const int Iterations = 8;
        private const float Slop = 0.005f;
        private const float Margin = 0.01f;

        internal readonly List<Body> Bodies = new List<Body>();
        private readonly List<Joint> joints = new List<Joint>();
        private readonly Dictionary<Tuple<Fixture, Fixture>, Contact> touching = new Dictionary<Tuple<Fixture, Fixture>, Contact>();

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public Vector2 Gravity { get; set; }

        public void AddJoint(Joint joint)
        {
            joints.Add(joint);
            joint.BodyA.Joints.Add(joint);
            joint.BodyB.Joints.Add(joint);
        }

        public void Step(float dt)
        {
            float h = dt / SubSteps;
            for (int s = 0; s < SubSteps; s++)
            {
                List<Contact> solid = FindContacts();
                Body[] bodies = Bodies.ToArray();
                foreach (Body b in bodies)
                    if (Active(b))
                        b.LinearVelocity += Gravity * h;

                foreach (Contact c in solid)
                    WarmStart(c);
                for (int i = 0; i < Iterations; i++)
                {
                    foreach (Joint j in joints)
                        if (Active(j.BodyA) || Active(j.BodyB))
                            j.SolveVelocity(h);
                    foreach (Contact c in solid)
                        SolveContact(c);
                }

                foreach (Body b in bodies)
                {
                    if (!Active(b))
                        continue;
                    b.Position += b.LinearVelocity * h;
                    b.Rotation += b.AngularVelocity * h;
                }

                foreach (Contact c in solid)
                    if (Detect(c.FixtureA, c.FixtureB, c))
                        Separate(c);
                foreach (Joint j in joints)
                    if (Active(j.BodyA) || Active(j.BodyB))
                        j.SolvePosition();
            }
        }

        private static bool Active(Body b)
        {
            return b.Enabled && b.BodyType == BodyType.Dynamic;
        }

        /// <summary>Updates the touching pairs, raising the events; returns the contacts that push.</summary>
        private List<Contact> FindContacts()
        {
            HashSet<Tuple<Fixture, Fixture>> seen = new HashSet<Tuple<Fixture, Fixture>>();
            List<Contact> solid = new List<Contact>();
            Body[] bodies = Bodies.ToArray();
            for (int i = 0; i < bodies.Length; i++)
            {
                for (int j = i + 1; j < bodies.Length; j++)
                {
                    Body a = bodies[i], b = bodies[j];
                    if (!a.Enabled || !b.Enabled || (!Active(a) && !Active(b)) || !a.CollidesWith(b))
                        continue;
                    foreach (Fixture fa in a.Fixtures.ToArray())
                    {
                        foreach (Fixture fb in b.Fixtures.ToArray())
                        {
                            if (!a.Enabled || !b.Enabled)
                                break;
                            Fixture first = fa, second = fb;
                            if (fa.Shape.ShapeType == ShapeType.Circle && fb.Shape.ShapeType == ShapeType.Polygon)
                            {
                                first = fb;
                                second = fa;
                            }
                            Tuple<Fixture, Fixture> key = Tuple.Create(first, second);
                            Contact contact;
                            bool known = touching.TryGetValue(key, out contact);
                            if (!known)
                                contact = new Contact(first, second);
                            if (!Detect(first, second, contact) || contact.Penetration < (known ? -Margin : 0))
                                continue;
                            if (!known)
                            {
                                bool keepA = first.RaiseCollision(second, contact);
                                bool keepB = second.RaiseCollision(first, contact);
                                if (!(keepA & keepB))
                                    continue;
                                touching[key] = contact;
                            }
                            seen.Add(key);
                            if (!first.IsSensor && !second.IsSensor && first.Body.Enabled && second.Body.Enabled)
                                solid.Add(contact);
                        }
                    }
                }
            }

            List<Tuple<Fixture, Fixture>> ended = new List<Tuple<Fixture, Fixture>>();
            foreach (Tuple<Fixture, Fixture> key in touching.Keys)
                if (!seen.Contains(key))
                    ended.Add(key);
            foreach (Tuple<Fixture, Fixture> key in ended)
            {
                touching.Remove(key);
                key.Item1.RaiseSeparation(key.Item2);
                key.Item2.RaiseSeparation(key.Item1);
            }
            return solid;
        }

        /// <summary>Fills the contact's geometry; false when the shapes are too far apart to matter.</summary>
        private static bool Detect(Fixture fa, Fixture fb, Contact c)
        {
            // Any pair without a circle as the second fixture never touches here, so two polygons
            // pass through each other; Farseer collides polygons with polygons.
            if (fb.Shape.ShapeType != ShapeType.Circle)
                return false;
            Body a = fa.Body, b = fb.Body;
            CircleShape circle = (CircleShape)fb.Shape;
            Vector2 center = b.WorldPoint(circle.Position);
            Vector2 localNormal, localPoint;
            float penetration;

            if (fa.Shape is CircleShape)
            {
                CircleShape other = (CircleShape)fa.Shape;
                Vector2 d = center - a.WorldPoint(other.Position);
                float dist = d.Length();
                Vector2 n = dist > 1e-6f ? d / dist : Vector2.UnitY;
                penetration = other.Radius + circle.Radius - dist;
                localNormal = Math2.Rotate(n, -a.Rotation);
                localPoint = other.Position + localNormal * other.Radius;
            }
            else
            {
                // Each polygon is treated as an axis-aligned box of HalfExtents in its body's
                // frame, centred on the body origin, not as the general convex polygon that
                // Farseer handles.
                Vector2 half = ((PolygonShape)fa.Shape).HalfExtents;
                Vector2 p = Math2.Rotate(center - a.Position, -a.Rotation);
                Vector2 closest = Vector2.Clamp(p, -half, half);
                if (closest == p)
                {
                    // centre inside the box: leave through the nearest face
                    float dx = half.X - Math.Abs(p.X), dy = half.Y - Math.Abs(p.Y);
                    if (dx < dy)
                    {
                        localNormal = new Vector2(Math.Sign(p.X) == 0 ? 1 : Math.Sign(p.X), 0);
                        closest.X = localNormal.X * half.X;
                        penetration = circle.Radius + dx;
                    }
                    else
                    {
                        localNormal = new Vector2(0, Math.Sign(p.Y) == 0 ? 1 : Math.Sign(p.Y));
                        closest.Y = localNormal.Y * half.Y;
                        penetration = circle.Radius + dy;
                    }
                }
                else
                {
                    Vector2 d = p - closest;
                    float dist = d.Length();
                    localNormal = d / dist;
                    penetration = circle.Radius - dist;
                }
                localPoint = closest;
            }

            if (penetration < -Margin)
                return false;
            c.Manifold.LocalNormal = localNormal;
            // Points[0].LocalPoint here is the touching point on FixtureA's surface in A's frame,
            // and LocalNormal is set for circle pairs too; Farseer stores circle B's centre in B's
            // frame and, for two circles, a zero LocalNormal.
            c.Manifold.Points[0].LocalPoint = localPoint;
            c.Normal = Math2.Rotate(localNormal, a.Rotation);
            c.Point = a.WorldPoint(localPoint);
            c.Penetration = penetration;
            return true;
        }

        private static void WarmStart(Contact c)
        {
            Body a = c.FixtureA.Body, b = c.FixtureB.Body;
            Vector2 p = c.Normal * c.NormalImpulse + new Vector2(-c.Normal.Y, c.Normal.X) * c.TangentImpulse;
            a.ApplyImpulseAt(-p, c.Point - a.Position);
            b.ApplyImpulseAt(p, c.Point - b.Position);
        }

        private static void SolveContact(Contact c)
        {
            Body a = c.FixtureA.Body, b = c.FixtureB.Body;
            float mA = a.InvMass, mB = b.InvMass, iA = a.InvInertia, iB = b.InvInertia;
            Vector2 rA = c.Point - a.Position, rB = c.Point - b.Position;
            Vector2 n = c.Normal, t = new Vector2(-n.Y, n.X);

            Vector2 dv = b.VelocityAt(rB) - a.VelocityAt(rA);
            float rnA = Math2.Cross(rA, n), rnB = Math2.Cross(rB, n);
            float kn = mA + mB + iA * rnA * rnA + iB * rnB * rnB;
            if (kn <= 0)
                return;
            float lambda = -Vector2.Dot(dv, n) / kn;
            float old = c.NormalImpulse;
            c.NormalImpulse = Math.Max(old + lambda, 0);
            Vector2 p = n * (c.NormalImpulse - old);
            a.ApplyImpulseAt(-p, rA);
            b.ApplyImpulseAt(p, rB);

            dv = b.VelocityAt(rB) - a.VelocityAt(rA);
            float rtA = Math2.Cross(rA, t), rtB = Math2.Cross(rB, t);
            float kt = mA + mB + iA * rtA * rtA + iB * rtB * rtB;
            float friction = (float)Math.Sqrt(c.FixtureA.Friction * c.FixtureB.Friction) * c.NormalImpulse;
            old = c.TangentImpulse;
            c.TangentImpulse = MathHelper.Clamp(old - Vector2.Dot(dv, t) / kt, -friction, friction);
            p = t * (c.TangentImpulse - old);
            a.ApplyImpulseAt(-p, rA);
            b.ApplyImpulseAt(p, rB);
        }

        private static void Separate(Contact c)
        {
            Body a = c.FixtureA.Body, b = c.FixtureB.Body;
            float mA = a.InvMass, mB = b.InvMass;
            float depth = c.Penetration - Slop;
            if (depth <= 0 || mA + mB == 0)
                return;
            Vector2 push = c.Normal * (0.8f * depth / (mA + mB));
            a.Position -= push * mA;
            b.Position += push * mB;
        }
    }
}
