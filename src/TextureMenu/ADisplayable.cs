using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// Anything a menu draws. Position and size are in the 800x480 reference space of the menus.
    /// </summary>
    public abstract class ADisplayable
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Visible { get; set; } = true;

        [XmlAttribute]
        public int X { get; set; }

        [XmlAttribute]
        public int Y { get; set; }

        [XmlAttribute]
        public int Width { get; set; }

        [XmlAttribute]
        public int Height { get; set; }

        internal Rectangle Bounds
        {
            get { return new Rectangle(X, Y, Width, Height); }
        }

        internal virtual void LoadContent(ContentManager content, MenuManager manager)
        {
        }

        internal abstract void Draw(MenuManager manager, SpriteBatch spriteBatch, Color color, bool selected);
    }

    /// <summary>
    /// A selectable item: a box with an optional caption in its left half and its value in the rest.
    /// </summary>
    public abstract class AMenuItem : ADisplayable
    {
        [XmlAttribute]
        public bool IsEnabled { get; set; } = true;

        [XmlAttribute]
        public string Caption { get; set; }

        internal Color ForeColor
        {
            get { return IsEnabled ? Color.White : Color.Gray; }
        }

        /// <summary>Left/Right (step -1/+1).</summary>
        internal virtual void Change(int step)
        {
        }

        /// <summary>Enter, gamepad A or a click.</summary>
        internal virtual void Activate(MenuManager manager)
        {
            manager.Change(this, 1);
        }

        /// <summary>Called when its menu is left with Back.</summary>
        internal virtual void Restore()
        {
        }

        internal override void Draw(MenuManager manager, SpriteBatch spriteBatch, Color color, bool selected)
        {
            manager.DrawBox(spriteBatch, Bounds, selected ? MenuManager.SelectedFill : MenuManager.ItemFill, selected ? Color.White : MenuManager.ItemBorder);
            Rectangle area = Bounds;
            if (Caption != null)
            {
                manager.DrawText(spriteBatch, Caption, area, ForeColor, 0f);
                area = new Rectangle(X + Width / 2, Y, Width - Width / 2, Height);
            }
            DrawValue(manager, spriteBatch, color, area, selected);
        }

        internal abstract void DrawValue(MenuManager manager, SpriteBatch spriteBatch, Color color, Rectangle area, bool selected);
    }
}
