/*
 * Gives the absolute X and Y distances between two vectors. For example, (3,1) and (1,4) give 2
 * and 3.
 */
using System;
using Microsoft.Xna.Framework;

namespace BrariTro.ExternalClasses.Util
{
    public static class Vector2Extensions
    {
        public static float XdeltaAbs(this Vector2 a, Vector2 b)
        {
            return Math.Abs(a.X - b.X);
        }

        public static float YdeltaAbs(this Vector2 a, Vector2 b)
        {
            return Math.Abs(a.Y - b.Y);
        }
    }
}
