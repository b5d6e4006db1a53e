using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A texture stretched over its rectangle, tinted; loaded from Path (a content name) or set by the game.
    /// </summary>
    public class ImageItem : ADisplayable
    {
        private string colorName;
        private Color tint = Color.White;

        [XmlIgnore]
        public Texture2D Texture { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        /// <summary>Name of a Color property (e.g. "MidnightBlue") the texture is tinted with.</summary>
        [XmlAttribute("Color")]
        public string ColorName
        {
            get { return colorName; }
            set
            {
                colorName = value;
                tint = MenuHelper.ParseColor(value);
            }
        }

        internal override void LoadContent(ContentManager content, MenuManager manager)
        {
            if (Path != null)
            {
                Texture = content.Load<Texture2D>(Path);
            }
        }

        internal override void Draw(MenuManager manager, SpriteBatch spriteBatch, Color color, bool selected)
        {
            if (Texture != null)
            {
                spriteBatch.Draw(Texture, manager.ToScreen(Bounds), new Color(tint.ToVector4() * color.ToVector4()));
            }
        }
    }
}
