/*
 * Stores a level object's scale, rotation in degrees and translation, and combines them into one
 * world matrix.
 */
using System;
using Microsoft.Xna.Framework;

namespace BrariTro.Util
{
    /// <summary>
    /// Scale, rotation (in degrees) and translation of a level object.
    /// </summary>
    [Serializable]
    public class MatrixTransforms
    {
        public MatrixTransforms()
        {
            // A unit scale makes a new instance give the identity matrix, since rotation and
            // translation start at zero.
            Scale = Vector3.One;
        }

        public Vector3 Scale { get; set; }
        public Vector3 Rotation { get; set; }
        public Vector3 Translation { get; set; }

        public Matrix CreateTransform()
        {
            // XNA uses row vectors, so a point is scaled first, then rotated about X, Y and Z in
            // turn, then translated.
            return Matrix.CreateScale(Scale)
                * Matrix.CreateRotationX(MathHelper.ToRadians(Rotation.X))
                * Matrix.CreateRotationY(MathHelper.ToRadians(Rotation.Y))
                * Matrix.CreateRotationZ(MathHelper.ToRadians(Rotation.Z))
                * Matrix.CreateTranslation(Translation);
        }
    }
}
