/*
 * Draws the level's fluid model and cycles its texture through a list of images at a fixed period.
 * ReloadConfig loads the model and every configured texture path and builds a fixed world matrix.
 * Draw counts elapsed milliseconds down to the next switch and advances the texture index with
 * wraparound. It then applies the current texture, world, view and projection to each mesh effect.
 * With no model path configured nothing is loaded and Draw returns at once.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BrariTro.Episode1.Configuration;
using BrariTro.Episode1.Components;

namespace BrariTro.Episode1.Levels
{
    public class FluidDeath : DrawableGameComponent, IConfigComponent
    {
        public float Time = 0.0f;
        public float amplitude = 0.005f;
        public float factor = 5f;

        public List<Texture2D> Textures;

        public FluidDeathConfig Config { get; private set; }

        /// <summary>
        /// Modelo en 3D del agua
        /// </summary>
        public Model Water { get; private set; }

        private Matrix World;
        /// <summary>
        /// Milliseconds left before the next texture switch; starting at 0, the first Draw with
        /// elapsed time moves from index 0 to 1, or back to 0 with a single texture.
        /// </summary>
        public double TimeToSwitch = 0;
        public int TextureIndex = 0;
        public float rotationX, rotationLightY;
        public float scale, posy;

        /// <summary>
        /// Efecto de la imagen
        /// </summary>
        public Effect effect { get; private set; }

        /// <summary>
        /// Referencia del juego base de XNA
        /// </summary>
        public GameBrariTro Game { get; private set; }

        public FluidDeath(GameBrariTro game, FluidDeathConfig config)
            : base(game)
        {
            Config = config;
            Game = game;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            ReloadConfig(Game.Content);
        }
        /// <summary>
        /// Se dibuja todo
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            if (Water == null) return;

            float msElapsed = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            TimeToSwitch -= msElapsed;
            if (TimeToSwitch < 0)
            {
                TimeToSwitch = Config.Period;

                TextureIndex++;
                // Wraps by the config's path count, e.g. with 3 paths the index runs 0, 1, 2, 0;
                // Textures is built from that same list, so the index stays in range.
                if (TextureIndex >= Config.TexturePaths.Count)
                    TextureIndex = 0;

            }

            Game.GraphicsDevice.BlendState = BlendState.Opaque;
            Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            Time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            foreach (ModelMesh mesh in Water.Meshes)
            {
                foreach (BasicEffect beffect in mesh.Effects)
                {
                    beffect.World = World;
                    beffect.View = Game.ViewMatrix;
                    beffect.Projection = Game.ProjectionMatrix;
                    // With an empty texture list the mesh is drawn untextured instead of indexing
                    // into the empty list.
                    beffect.TextureEnabled = Textures.Count > 0;
                    if (beffect.TextureEnabled)
                        beffect.Texture = Textures[TextureIndex];
                }
                mesh.Draw();
            }

            base.Draw(gameTime);
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public void UpdateWorld()
        {
        }

        public void ReloadConfig(ContentManager content)
        {
            UpdateWorld();
            if (Config.WaterPath != null && Config.WaterPath.Trim() != string.Empty)
                Water = content.Load<Model>(Config.WaterPath);
            else
                return;
            Textures = Config.TexturePaths.Select(t => content.Load<Texture2D>(t.Path)).ToList();
            // Rotates 90° about Y, flips 180° about X, scales by 10, then translates to the
            // configured position; translating last keeps the offset from being scaled.
            World = Matrix.CreateRotationY(MathHelper.ToRadians(90f)) * Matrix.CreateRotationX(MathHelper.ToRadians(180f)) * Matrix.CreateScale(10f) * Matrix.CreateTranslation(Config.Position);
        }
    }
}
