/*
 * Adds a circular collision fixture to the character's torso body and draws it with the shared
 * sphere model. The constructor scales the radius and offset by the character's physics scale. It
 * attaches the circle at that offset, so it follows the torso's motion. Draw combines a fixed
 * local matrix, built once, with the torso's current rotation and the character's position.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Physics
{
    /// <summary>
    /// A circle of the fighter's torso (the head or the body), drawn with the sphere model like MotorSphere.
    /// </summary>
    public class BoundingSphere
    {
        public PlayableCharacter Character;
        public Fixture Fix;
        public Vector2 Offset;
        public float R;
        public Matrix World;

        public BoundingSphere(PlayableCharacter character, Vector2 offset, float radius, float density, object userData)
        {
            this.Character = character;
            // The offset and radius are stored already scaled. The fixture, the World matrix and R
            // all use the scaled values.
            this.Offset = offset * character.CharPhysx.Scale;
            this.R = radius * character.CharPhysx.Scale;
            Fix = FixtureFactory.AttachCircle(this.R, density, character.CharPhysx.Torso, this.Offset);
            // The caller's userData lets collision code tell which circle, such as head or body, a
            // contact belongs to.
            Fix.UserData = userData;
            // This scales the model by the diameter 2R and moves it to the offset in torso space.
            // The rotation and position are added per frame in Draw.
            World = Matrix.CreateScale(this.R * 2) * Matrix.CreateTranslation(this.Offset.X, this.Offset.Y, 0);
        }

        public void Draw()
        {
            // The order matters. The offset is rotated about the torso origin and then moved to
            // Character.Position. Rotating after the translation would make the sphere orbit the
            // world origin instead.
            Matrix model = World * Matrix.CreateRotationZ(Character.CharPhysx.Torso.Rotation) * Matrix.CreateTranslation(new Vector3(Character.Position, 0));

            foreach (ModelMesh mesh in Character.CharPhysx.SphereModel.Meshes)
            {
                foreach (BasicEffect beffect in mesh.Effects)
                {
                    // The effect settings are written again on every draw because the sphere
                    // model's effects are shared with its other users.
                    beffect.DiffuseColor = new Vector3(0, 1, 1);
                    beffect.EnableDefaultLighting();
                    beffect.PreferPerPixelLighting = true;
                    beffect.World = model;
                    beffect.View = Character.game.ViewMatrix;
                    beffect.Projection = Character.game.ProjectionMatrix;
                }
                mesh.Draw();
            }
        }
    }
}
