/*
 * Draws the level's background texture as a 2D sprite stretched over the whole viewport, loading
 * it from the level config's background path. LoadContent calls ReloadConfig, which loads the
 * texture and then has UpdateWorld size the target rectangle from the current viewport. After the
 * sprite pass, Draw resets blend and depth state so later 3D models render opaque with depth
 * testing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BrariTro.Episode1.Components;

namespace BrariTro.Episode1.Levels
{
    public class Background : DrawableGameComponent, IConfigComponent
    {
        private Level level;
        public GameBrariTro GameFW { get; private set; }
        private Rectangle rect;

        /// <summary>
        /// Contenido de la textura como tal.
        /// </summary>
        public Texture2D Texture { get; private set; }

        public Background(GameBrariTro game, Level level)
            : base(game)
        {
            this.GameFW = game;
            this.level = level;
            
        }

        public override void Initialize()
        {
            base.Initialize();
            GameFW.GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
        }

        protected override void LoadContent()
        {
            ReloadConfig(Game.Content);
            base.LoadContent();
        }

              

        /// <summary>
        /// Draws the back textures
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            GameFW.SpriteBatch.Begin();
            GameFW.SpriteBatch.Draw(Texture, rect, Color.White);
            GameFW.SpriteBatch.End();

            // SpriteBatch.End leaves its own blend and depth state on the device; restoring Opaque
            // and Default lets the 3D draws that follow depth-test normally.
            GameFW.GraphicsDevice.BlendState = BlendState.Opaque;
            GameFW.GraphicsDevice.DepthStencilState = DepthStencilState.Default;            
        }

        public void ReloadConfig(ContentManager content)
        {
            Texture = content.Load<Texture2D>(level.Config.BackgroundPath);
            UpdateWorld();
        }

        public void UpdateWorld()
        {
            // Must be called again after the viewport changes size, otherwise the texture keeps
            // covering the old dimensions.
            rect = new Rectangle(0,0,GameFW.GraphicsDevice.Viewport.Width,GameFW.GraphicsDevice.Viewport.Height);
        }
    }
}
