using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// Text, left-aligned or centred in its rectangle and vertically centred; lines are separated by '\n'.
    /// </summary>
    public class Label : ADisplayable
    {
        private string colorName;

        [XmlAttribute]
        public string Text { get; set; }

        [XmlIgnore]
        public Color TextColor { get; set; } = Color.White;

        /// <summary>Name of a Color property (e.g. "Gold") for TextColor.</summary>
        [XmlAttribute("Color")]
        public string ColorName
        {
            get { return colorName; }
            set
            {
                colorName = value;
                TextColor = MenuHelper.ParseColor(value);
            }
        }

        [XmlAttribute]
        public bool Centered { get; set; }

        internal override void Draw(MenuManager manager, SpriteBatch spriteBatch, Color color, bool selected)
        {
            manager.DrawText(spriteBatch, Text, Bounds, TextColor, Centered ? 0.5f : 0f);
        }
    }
}
