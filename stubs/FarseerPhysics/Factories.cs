// Stand-in for Farseer Physics (not served by any registry here): the factory calls the game makes.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class FixtureFactory
    {
        public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset)
        {
            return Attach(body, new CircleShape(radius, offset), density, null);
        }

        internal static Fixture Attach(Body body, Shape shape, float density, object userData)
        {
            Fixture fixture = new Fixture(body, shape, density, userData);
            body.Fixtures.Add(fixture);
            return fixture;
        }
    }

    /// <summary>Bodies are static until their type is changed; the user data goes to the body and its fixture.</summary>
    public static class BodyFactory
    {
        public static Body CreateCircle(World world, float radius, float density, object userData)
        {
            Body body = new Body(world) { UserData = userData };
            FixtureFactory.Attach(body, new CircleShape(radius, Vector2.Zero), density, userData);
            return body;
        }

        public static Body CreateCircle(World world, float radius, float density, Vector2 position)
        {
            Body body = CreateCircle(world, radius, density, (object)null);
            body.Position = position;
            return body;
        }

        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position, object userData = null)
        {
            Body body = new Body(world) { UserData = userData, Position = position };
            FixtureFactory.Attach(body, new PolygonShape(width, height), density, userData);
            return body;
        }
    }
}
