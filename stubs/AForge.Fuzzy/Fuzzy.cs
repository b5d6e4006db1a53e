// Stand-in for AForge.NET's fuzzy library (AForge, AForge.Fuzzy), which no package registry here serves.
// Only what the game's AI calls: points of a membership function, and a piecewise linear membership.
namespace AForge
{
    public struct Point
    {
        public float X;
        public float Y;

        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}

namespace AForge.Fuzzy
{
    public interface IMembershipFunction
    {
        float GetMembership(float x);
    }

    /// <summary>
    /// Membership by linear interpolation between the points (ordered by X);
    /// left of the first point the first value, right of the last point the last value.
    /// </summary>
    public class PiecewiseLinearFunction : IMembershipFunction
    {
        private readonly AForge.Point[] points;

        public PiecewiseLinearFunction(AForge.Point[] points)
        {
            this.points = points;
        }

        public float GetMembership(float x)
        {
            if (x <= points[0].X)
                return points[0].Y;
            for (int i = 1; i < points.Length; i++)
            {
                if (x < points[i].X)
                {
                    AForge.Point a = points[i - 1], b = points[i];
                    return a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
                }
            }
            return points[points.Length - 1].Y;
        }
    }
}
