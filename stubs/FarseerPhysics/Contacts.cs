// Stand-in for Farseer Physics (not served by any registry here): a touching pair of fixtures.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    public struct ManifoldPoint
    {
        /// <summary>The contact point relative to the body of FixtureA.</summary>
        public Vector2 LocalPoint;
    }

    public class Manifold
    {
        /// <summary>The normal from FixtureA to FixtureB in FixtureA's body frame (a box's face normal).</summary>
        public Vector2 LocalNormal;
        public ManifoldPoint[] Points = new ManifoldPoint[1];
    }

    public class Contact
    {
        internal Contact(Fixture a, Fixture b)
        {
            FixtureA = a;
            FixtureB = b;
            Manifold = new Manifold();
        }

        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }
        public Manifold Manifold { get; private set; }

        // world-space state of the last detection
        internal Vector2 Normal;
        internal Vector2 Point;
        internal float Penetration;
        internal float NormalImpulse;
        internal float TangentImpulse;
    }
}
