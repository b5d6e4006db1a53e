// Stand-in for Farseer Physics (not served by any registry here): the revolute joint with a motor
// that holds a fighter's wheel under its torso and turns it.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        protected Joint(Body bodyA, Body bodyB)
        {
            BodyA = bodyA;
            BodyB = bodyB;
            CollideConnected = false;
        }

        public Body BodyA { get; private set; }
        public Body BodyB { get; private set; }
        public bool CollideConnected { get; set; }

        internal abstract void SolveVelocity(float dt);
        internal abstract void SolvePosition();
    }

    public class RevoluteJoint : Joint
    {
        public RevoluteJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
            : base(bodyA, bodyB)
        {
            LocalAnchorA = localAnchorA;
            LocalAnchorB = localAnchorB;
        }

        public Vector2 LocalAnchorA { get; set; }
        public Vector2 LocalAnchorB { get; set; }
        public bool MotorEnabled { get; set; }
        public float MaxMotorTorque { get; set; }
        /// <summary>Angular speed of BodyB relative to BodyA that the motor keeps.</summary>
        public float MotorSpeed { get; set; }

        internal override void SolveVelocity(float dt)
        {
            Body a = BodyA, b = BodyB;
            float mA = a.InvMass, mB = b.InvMass, iA = a.InvInertia, iB = b.InvInertia;

            if (MotorEnabled && iA + iB > 0)
            {
                float cdot = b.AngularVelocity - a.AngularVelocity - MotorSpeed;
                float impulse = MathHelper.Clamp(-cdot / (iA + iB), -MaxMotorTorque * dt, MaxMotorTorque * dt);
                a.AngularVelocity -= iA * impulse;
                b.AngularVelocity += iB * impulse;
            }

            Vector2 rA = Math2.Rotate(LocalAnchorA, a.Rotation), rB = Math2.Rotate(LocalAnchorB, b.Rotation);
            Vector2 c = b.VelocityAt(rB) - a.VelocityAt(rA);
            Vector2 p = -Solve(mA, mB, iA, iB, rA, rB, c);
            a.ApplyImpulseAt(-p, rA);
            b.ApplyImpulseAt(p, rB);
        }

        internal override void SolvePosition()
        {
            Body a = BodyA, b = BodyB;
            float mA = a.InvMass, mB = b.InvMass;
            if (mA + mB == 0)
                return;
            Vector2 rA = Math2.Rotate(LocalAnchorA, a.Rotation), rB = Math2.Rotate(LocalAnchorB, b.Rotation);
            Vector2 error = (b.Position + rB) - (a.Position + rA);
            // Only positions move, split by inverse mass, and rotations stay as they are;
            // Farseer's revolute joint corrects the anchor gap with impulses that also turn the
            // bodies.
            a.Position += error * (mA / (mA + mB));
            b.Position -= error * (mB / (mA + mB));
        }

        private static Vector2 Solve(float mA, float mB, float iA, float iB, Vector2 rA, Vector2 rB, Vector2 c)
        {
            float k11 = mA + mB + iA * rA.Y * rA.Y + iB * rB.Y * rB.Y;
            float k12 = -iA * rA.X * rA.Y - iB * rB.X * rB.Y;
            float k22 = mA + mB + iA * rA.X * rA.X + iB * rB.X * rB.X;
            float det = k11 * k22 - k12 * k12;
            if (det == 0)
                return Vector2.Zero;
            return new Vector2(k22 * c.X - k12 * c.Y, k11 * c.Y - k12 * c.X) / det;
        }
    }
}
