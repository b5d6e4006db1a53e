/*
 * Holds the camera placement and projection settings of a level, and builds the view and
 * projection matrices from them. CameraAndPerspective creates both parts with their defaults and
 * lets a property grid expand them.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// The view of a level: where the camera stands and its projection.
    /// </summary>
    public class CameraAndPerspective
    {
        public CameraAndPerspective()
        {
            CameraConfig = new Camera();
            PerspectiveConfig = new Perspective();
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Camera CameraConfig { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Perspective PerspectiveConfig { get; set; }
    }

    /// <summary>
    /// A camera in front of the level looking at its centre.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// By default the camera stands one unit up and InitCameraDistance along Z, looking at the
        /// origin.
        /// </summary>
        public Vector3 Position = new Vector3(0, 1, GameBrariTro.InitCameraDistance);
        public Vector3 Target = Vector3.Zero;

        public Matrix CameraLookAt()
        {
            return Matrix.CreateLookAt(Position, Target, Vector3.Up);
        }
    }

    public class Perspective
    {
        public float FieldOfView = 45f;
        /// <summary>
        /// About 1.667, the default 800×480 back buffer.
        /// </summary>
        public float AspectRatio = 800f / 480f;
        public float NearPlane = 0.1f;
        public float FarPlane = 1000f;

        public static Perspective Default(GraphicsDeviceManager graphics)
        {
            // For an 800×480 back buffer this gives 800 / 480 ≈ 1.667.
            return new Perspective { AspectRatio = (float)graphics.PreferredBackBufferWidth / graphics.PreferredBackBufferHeight };
        }

        public Matrix PerspectiveFiledOfView()
        {
            // FieldOfView is kept in degrees and converted to radians here.
            return Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FieldOfView), AspectRatio, NearPlane, FarPlane);
        }
    }
}
