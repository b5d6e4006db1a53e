/*
 * Shows a short text centred above a character and clears it after a timeout. The SetText
 * overloads set the text, colour and lifetime in seconds (2 by default) and re-measure the string
 * for centring. Update counts the lifetime down by elapsed game time and blanks the text when it
 * runs out. Draw calls Update itself, then projects the character's world position to the screen
 * and draws the text there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components
{
    public class PopUpText : DrawableGameComponent
    {
        public string Text;
        public double Time;
        private Color DefaultColor;
        private Color Color;
        private Vector2 Offset;
        private Vector2 Dimensions;
        private GameBrariTro GameBrariTro;
        private SpriteFont font;
        private PlayableCharacter Character;
        


        public PopUpText(PlayableCharacter player, Color color, SpriteFont font): base(player.Game) 
        {
            GameBrariTro = player.game;
            this.font = font;
            Character = player;
            DefaultColor = color;
            Color = color;
            // Places the text 0.5 world units above the character's position.
            Offset = new Vector2(0, 0.5f);
            Text = String.Empty;
            // Half the measured size is subtracted at draw time so the text is centred on the
            // projected point.
            Dimensions = font.MeasureString(Text) / 2;
        }

        public void SetText(string text)
        {
            SetText(text, 2);
        }

        /// <summary>
        /// This overload also returns the colour to the default, undoing any colour set by an
        /// earlier call.
        /// </summary>
        public void SetText(string text, double time)
        {
            Text = text;
            Time = time;
            Color = DefaultColor;
            Dimensions = font.MeasureString(Text) / 2;
        }
        public void SetText(string text, Color color)
        {
            SetText(text, color, 2);
        }

        public void SetText(string text, Color color, double time)
        {
            Text = text;
            Time = time;
            Color = color;
            Dimensions = font.MeasureString(Text) / 2;
        }


        public override void Update(GameTime time)
        {
            // A Time of 0 means nothing is showing. Once the countdown drops below zero,
            // everything is reset. Example: Time 0.01 minus 0.016 s elapsed gives -0.006, which
            // clears the text.
            if (Time > 0)
                Time -= time.ElapsedGameTime.TotalSeconds; 
            if (Time < 0)
            {
                Time = 0;
                Text = String.Empty;
                Color = DefaultColor;
                Dimensions = font.MeasureString(Text) / 2;
            }
            
            
        }

        public override void Draw(GameTime time)
        {
            // The countdown advances on every Draw call.
            Update(time);
            GameBrariTro.SpriteBatch.Begin();
            GameBrariTro.SpriteBatch.DrawString(font, Text,
                GameBrariTro.WorldToScreenPosition(
                    new Vector3(
                        Character.Position + Offset, 
                        0)
                    ) - Dimensions, Color
                );
            GameBrariTro.SpriteBatch.End();
            // SpriteBatch leaves alpha blending on and depth testing off, so these are restored
            // for the 3D drawing that follows.
            GameBrariTro.GraphicsDevice.BlendState = BlendState.Opaque;
            GameBrariTro.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

    }
}
