/*
 * Draws the touch controls of a TouchController every frame, tinting each control with
 * HighlightColor while its input is active. The constructor loads the textures and colours, and
 * Initialize creates the SpriteBatch and the thumbstick frame. Draw needs both of those, and picks
 * one layout from controller.UseArrows: arrow and button regions with two diagonal overlays, or a
 * framed thumbstick with attack and defence circles.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using BrariTro.TextureMenu;

namespace CyviTia.XNA.RemoteController
{
    public class TouchGamePadDisplay : DrawableGameComponent
    {
        Texture2D circle;
        protected SpriteBatch spriteBatch;
        protected Texture2D[] controllerTextures;
        protected TouchController controller;
        protected String[] labels;
        protected Texture2D[] extraTextures;
        protected Rectangle border;
        
        public TouchGamePadDisplay(Game game, ContentManager content, TouchController controller)
            : base(game)
        {
            Regions = controller.Regions;
            this.controller = controller;
            // Alpha values of 80 and 100 out of 255 keep every control see-through over the game.
            Color EnabledColor = Color.FromNonPremultiplied(214, 0, 0, 80);
            Color MainColor = Color.FromNonPremultiplied(0, 107, 214, 80);
            HighlightColor = Color.FromNonPremultiplied(255, 138, 20, 100);
            Color DefenceColor = Color.FromNonPremultiplied(128, 214, 0, 80);


            labels = new String[] { "Up", "Left", "Down", "Right", "ATK", "DEF" };
            // Entries 0 to 5 follow the region order, and 6 and 7 colour the up-left and up-right
            // overlays. Draw reads those two at Regions.Length and Regions.Length + 1, so at most
            // six regions fit.
            ButtonColors = new Color[] { MainColor, MainColor, MainColor, MainColor, EnabledColor, DefenceColor, MainColor, MainColor };

            circle = content.Load<Texture2D>("controller\\touch_circle");
            controllerTextures = new Texture2D[] { 
				content.Load<Texture2D>("controller\\touch_up"), 
                content.Load<Texture2D>("controller\\touch_left"), 
                content.Load<Texture2D>("controller\\touch_down"),
                content.Load<Texture2D>("controller\\touch_right"),  
                circle,
                circle};
            extraTextures = new Texture2D[]{
                content.Load<Texture2D>("controller\\touch_upleft"), 
                content.Load<Texture2D>("controller\\touch_upright")};
        }

        public Texture2D BorderTexture
        {
            get;
            protected set;
        }
        public Rectangle[] Regions
        {
            get;
            protected set;
        }
        public Color[] ButtonColors
        {
            get;
            protected set;
        }
        public Color HighlightColor
        {
            get;
            protected set;
        }
        public override void Initialize()
        {
            base.Initialize();
            Color BorderColor = new Color(50, 65, 160, 120);
            BorderTexture = MenuHelper.CreateFillTexture(BorderColor, GraphicsDevice);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Pads the default thumbstick area by 5 pixels per side: 100 by 100 at (20, 300) gives
            // a frame of 110 by 110 at (15, 295).
            border = new Rectangle(controller.ThumbstickDefault.X - 5, controller.ThumbstickDefault.Y-5, controller.ThumbstickDefault.Width+10, controller.ThumbstickDefault.Height+10);
        }
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            spriteBatch.Begin();
            BrariTro.Episode1.Controller.VirtualGamepadState state = controller.GetState();
            if (controller.UseArrows)
            {
                for (int i = 0; i < Regions.Length; i++)
                {
                    // Each region is drawn with the texture and state bit of the same index, so 0
                    // is up, 1 left, 3 right, and 4 and 5 are the two circles.
                    spriteBatch.Draw(controllerTextures[i], Regions[i], state[i] ? HighlightColor : ButtonColors[i]);
                }
                // The diagonals have no state bit of their own: up-left lights when up (0) and
                // left (1) are both held, and up-right when up (0) and right (3) are.
                spriteBatch.Draw(extraTextures[0], controller.UpLeftRegion, (state[0] && state[1]) ? HighlightColor : ButtonColors[Regions.Length]);
                spriteBatch.Draw(extraTextures[1], controller.UpRightRegion, (state[0] && state[3]) ? HighlightColor : ButtonColors[Regions.Length + 1]);
            }
            else
            {
                MenuHelper.DrawBorder(spriteBatch, BorderTexture, border, Color.White, 4);
                // The stick's highlight comes from ThumbstickHit rather than the state array, and
                // its normal colour is entry 1.
                spriteBatch.Draw(circle, controller.Thumbstick, controller.ThumbstickHit ? HighlightColor : ButtonColors[1]);
                spriteBatch.Draw(circle, controller.Attack, state[4] ? HighlightColor : ButtonColors[4]);
                spriteBatch.Draw(circle, controller.Defence, state[5] ? HighlightColor : ButtonColors[5]);

            }
            spriteBatch.End();

        }
    }
}
