// Stand-in for Farseer Physics (not served by any registry here): the two shapes the game builds.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public enum ShapeType
    {
        Circle,
        Polygon
    }

    public abstract class Shape
    {
        public abstract ShapeType ShapeType { get; }
        public abstract float Area { get; }
        public abstract float Inertia(float mass);
    }

    public class CircleShape : Shape
    {
        public float Radius;
        public Vector2 Position;

        public CircleShape(float radius, Vector2 position)
        {
            Radius = radius;
            Position = position;
        }

        public override ShapeType ShapeType { get { return ShapeType.Circle; } }
        public override float Area { get { return MathHelper.Pi * Radius * Radius; } }
        public override float Inertia(float mass) { return mass * (0.5f * Radius * Radius + Position.LengthSquared()); }
    }

    /// <summary>An axis-aligned box in body coordinates, centred on the body.</summary>
    public class PolygonShape : Shape
    {
        public Vector2 HalfExtents;

        /// <summary>
        /// Unlike Farseer, whose PolygonShape is built from vertices and a density, this stub takes
        /// only a width and height and keeps their halves.
        /// </summary>
        public PolygonShape(float width, float height)
        {
            HalfExtents = new Vector2(width / 2, height / 2);
        }

        public override ShapeType ShapeType { get { return ShapeType.Polygon; } }
        public override float Area { get { return 4 * HalfExtents.X * HalfExtents.Y; } }
        public override float Inertia(float mass) { return mass * HalfExtents.LengthSquared() / 3f; }
    }
}
