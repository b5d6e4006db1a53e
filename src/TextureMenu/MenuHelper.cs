using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    public static class MenuHelper
    {
        /// <summary>A 1x1 texture of that colour.</summary>
        public static Texture2D CreateFillTexture(Color color, GraphicsDevice device)
        {
            var texture = new Texture2D(device, 1, 1);
            texture.SetData(new[] { color });
            return texture;
        }

        /// <summary>Draws the four edges of rect, width pixels thick, inside it.</summary>
        public static void DrawBorder(SpriteBatch spriteBatch, Texture2D texture, Rectangle rect, Color color, int width)
        {
            spriteBatch.Draw(texture, new Rectangle(rect.X, rect.Y, rect.Width, width), color);
            spriteBatch.Draw(texture, new Rectangle(rect.X, rect.Bottom - width, rect.Width, width), color);
            spriteBatch.Draw(texture, new Rectangle(rect.X, rect.Y, width, rect.Height), color);
            spriteBatch.Draw(texture, new Rectangle(rect.Right - width, rect.Y, width, rect.Height), color);
        }

        /// <summary>The Color property of that name, e.g. "Gold".</summary>
        internal static Color ParseColor(string name)
        {
            return (Color)typeof(Color).GetProperty(name).GetValue(null);
        }
    }
}
