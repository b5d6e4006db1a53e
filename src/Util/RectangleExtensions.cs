using System;
using Microsoft.Xna.Framework;

namespace BrariTro.Util
{
    public static class RectangleExtensions
    {
        /// <summary>Contains the point with its coordinates cut to whole pixels.</summary>
        public static bool ContainsCropped(this Rectangle rect, Vector2 point)
        {
            return rect.Contains((int)point.X, (int)point.Y);
        }

        /// <summary>Contains the point with its coordinates rounded to whole pixels.</summary>
        public static bool ContainsRounded(this Rectangle rect, Vector2 point)
        {
            return rect.Contains((int)Math.Round(point.X), (int)Math.Round(point.Y));
        }

        public static Vector2 LocationV2(this Rectangle rect)
        {
            return new Vector2(rect.X, rect.Y);
        }

        public static Rectangle OffsetXY(this Rectangle rect, Vector2 offset)
        {
            return new Rectangle(rect.X + (int)offset.X, rect.Y + (int)offset.Y, rect.Width, rect.Height);
        }
    }
}
