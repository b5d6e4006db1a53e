/*
 * Places one level platform: a static physics rectangle sized from its configuration, plus a lit
 * 3D model drawn at the configured transform. LoadContent calls ReloadConfig. ReloadConfig creates
 * the body, lets UpdateWorld rotate it and build the world matrix, then loads the model and its
 * bone transforms. Draw uses the model and these matrices, so it works only after content has
 * loaded. Tiles built with physics disabled get no body and are only drawn.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Factories;

using FarseerPhysics.Dynamics;

using BrariTro.Episode1.Levels;
namespace BrariTro.Episode1.Components
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class PlatformTile : DrawableGameComponent, IConfigComponent
    {
        //-------------------------------------------------
        // Properties
        //-------------------------------------------------
        public GameBrariTro game;
        public Model model;
        private Matrix[] transforms;
        public Vector3 scale;
        public Matrix worldMatrix;
        public Body body;
        public bool loadPhysics;

        public PlatformEdge edge;

        Texture2D tmptexture;

        /// <summary>
        /// Set only in the constructor; the private setter stops other classes from replacing it.
        /// </summary>
        private PlatformConfig _Config;
        public PlatformConfig Config
        {
            get { return _Config; }
            private set { _Config = value; }
        }

        /// <summary>
        /// Builds a tile that has a physics body.
        /// </summary>
        public PlatformTile(GameBrariTro game, PlatformConfig config) :
            this(game, config, true)
        {
        }

        public PlatformTile(GameBrariTro game, PlatformConfig config, bool loadPhysics) :
            base(game)
        {
            edge = new PlatformEdge(config);

            this.game = game;
            this.Config = config;
            this.loadPhysics = loadPhysics;
        }

        protected override void LoadContent()
        {
            // Reload the configuration
            ReloadConfig(Game.Content);

            tmptexture = Game.Content.Load<Texture2D>("menu\\textbox_frame");

            // Let's go
            base.LoadContent();
        }

        //-------------------------------------------------
        // Updating methods
        //-------------------------------------------------
        public void UpdateWorld()
        {
            // The configured width and height become the X and Y scale.
            scale = new Vector3(Config.Width, Config.Height, 1.0f);

            if ( loadPhysics )
            {
                // The rotation in the config is in degrees. When it is zero, SetTransform is
                // skipped and the body stays where it was created at the translation.
                if (Config.Transforms.Rotation.Z != 0)
                {
                    body.SetTransform(new Vector2(Config.Transforms.Translation.X, Config.Transforms.Translation.Y),
                        MathHelper.ToRadians(Config.Transforms.Rotation.Z));
                }

                body.IsStatic = true;
            }

            // Draw places the model with this matrix, which comes only from the configured
            // transforms.
            worldMatrix = Config.Transforms.CreateTransform();
        }

        public void ReloadConfig(ContentManager content)
        {
            // The body must exist before UpdateWorld runs, because UpdateWorld uses it when
            // physics is on.
            if ( loadPhysics )
            {
                // Creates a rectangle of the configured width and height with density 1, centred
                // on the translation's X and Y, with this tile as its user data.
                body = BodyFactory.CreateRectangle(game.PhysicsWorld, Config.Width, Config.Height, 1.0f,
                    new Vector2(Config.Transforms.Translation.X, Config.Transforms.Translation.Y), this);
                body.IsStatic = true;
            }

            UpdateWorld();

            model = content.Load<Model>(Config.ModelPath);
            // Absolute bone transforms are copied once here. Draw multiplies each mesh's bone
            // transform by worldMatrix, bone first, so the mesh parts keep their layout inside the
            // placed tile.
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
        }

        public override void Update(GameTime gameTime)
        {
            // Let the parent class do an update
            base.Update(gameTime);
        }

        //-------------------------------------------------
        // Drawing methods
        //-------------------------------------------------
        public override void Draw(GameTime gameTime)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Each frame every effect gets the same fixed lighting: a white light from (0,
                    // -3, -5), dim diffuse and specular colours, and bright ambient light.
                    effect.Alpha = 1;
                    effect.LightingEnabled = true;
                    effect.TextureEnabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = new Vector3(0, -3, -5);
                    effect.DiffuseColor = new Vector3(0.3f, 0.3f, 0.3f);
                    effect.SpecularColor = new Vector3(0.2f, 0.2f, 0.2f);
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.World = transforms[mesh.ParentBone.Index] * worldMatrix;
                    effect.View = game.ViewMatrix;
                    effect.Projection = game.ProjectionMatrix;
                }
                mesh.Draw();
            }

            base.Draw(gameTime);
        }

        public override string ToString()
        {
            // Returns a fixed label whatever the configuration.
            return "tile";
        }
    }
}
