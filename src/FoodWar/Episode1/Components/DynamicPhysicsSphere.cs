/*
 * Pairs a dynamic Farseer circle body with a 3D "sphere" model so the model follows the body.
 * Update rebuilds the world matrix from the body's position and rotation, and Draw renders each
 * mesh in red with its bone transform composed with that matrix and the game's view and
 * projection. The constructor does not add the component to game.Components itself.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Graphics;

namespace FoodWar.Episode1.Components
{
    public class DynamicPhysicsSphere : DrawableGameComponent
    {
        public BrariTro.Episode1.GameBrariTro game;
        public Model model;
        Matrix[] transforms;

        public Vector3 position, scale;
        public Matrix worldMatrix;
        public Body body;

        public DynamicPhysicsSphere(Game game, float x, float y, float radius)
            : base(game)
        {
            this.game = (BrariTro.Episode1.GameBrariTro)game;
            position = new Vector3(x, y, 0);
            // The model is scaled by the diameter on all three axes, so radius 0.5 scales it by 1.
            scale = new Vector3(radius * 2, radius * 2, radius * 2);
            body = BodyFactory.CreateCircle(this.game.PhysicsWorld, radius, 1f, new Vector2(position.X, position.Y));

            body.BodyType = BodyType.Dynamic;
            // Adds 5 to the mass that the circle's density of 1 gave it.
            body.Mass += 5f;
            body.AngularVelocity += 0f;
            worldMatrix = Matrix.CreateScale(scale) * Matrix.CreateTranslation(position);
        }

        public override void Initialize()
        {
            base.Initialize();
        }


        protected override void LoadContent()
        {
            model = game.Content.Load<Model>("sphere");
            // Absolute bone transforms are read once after loading and reused in every Draw.
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            position = new Vector3(body.Position.X, body.Position.Y, 0);
            worldMatrix = Matrix.CreateScale(scale) * Matrix.CreateRotationZ(body.Rotation)*Matrix.CreateTranslation(position);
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
                    // Places each mesh by its bone's absolute transform, then applies the
                    // body-driven world matrix.
                    effect.World = transforms[mesh.ParentBone.Index] * worldMatrix;
                    effect.View = game.ViewMatrix;
                    effect.Projection = game.ProjectionMatrix;
                }
                mesh.Draw();
            }

            base.Draw(gameTime);
        }
    }
}
