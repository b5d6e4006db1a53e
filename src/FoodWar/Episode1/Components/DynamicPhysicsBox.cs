/*
 * Pairs a dynamic Farseer rectangle body with a 3D "box" model so the model follows the body. The
 * constructor creates the body in the game's physics world and adds the component to
 * game.Components. Update copies the body's position and rotation into the world matrix, and Draw
 * renders the model in red with that matrix and the game's view and projection.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Graphics;

namespace FoodWar.Episode1.Components
{
    public class DynamicPhysicsBox : DrawableGameComponent
    {
        public BrariTro.Episode1.GameBrariTro game;
        public Model model;
        Matrix[] transforms;

        public Vector3 position, scale;
        public Matrix worldMatrix;
        public Body body;

        public DynamicPhysicsBox(Game game, float x, float y, float width, float height):base(game)
        {
            this.game = (BrariTro.Episode1.GameBrariTro)game;
            position = new Vector3(x,y, 0);
            scale = new Vector3(width, height,1);

            // The physics rectangle is 90% of the given width and height with density 1, while the
            // drawn model keeps the full size.
            body = BodyFactory.CreateRectangle(this.game.PhysicsWorld, scale.X*0.9f, scale.Y*0.9f, 1f, new Vector2(position.X, position.Y));
            body.BodyType = BodyType.Dynamic;

            worldMatrix = Matrix.CreateScale(scale) * Matrix.CreateTranslation(position);
            
            game.Components.Add(this);
        }

        public override void Initialize()
        {
            base.Initialize();
        }


        protected override void LoadContent()
        {
            model = game.Content.Load<Model>("box");
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            position = new Vector3(body.Position.X, body.Position.Y, 0);
            // Scale first, then rotate about Z by the body's angle, then move to the body's
            // position; this order keeps the scaling in the model's own axes.
            worldMatrix = Matrix.CreateScale(scale) * Matrix.CreateRotationZ(body.Rotation) * Matrix.CreateTranslation(position);
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.Alpha = 1.0f;
                    effect.DiffuseColor = new Vector3(1f, 0f, 0f);
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;
                    // Each mesh is placed with the world matrix alone.
                    effect.World = worldMatrix;
                    effect.View = game.ViewMatrix;
                    effect.Projection = game.ProjectionMatrix;
                }
                mesh.Draw();
            }
            
            base.Draw(gameTime);
        }
    }
}
