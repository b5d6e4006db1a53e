using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A public method called by name: Target "Game" = the game given to MenuManager.Load, "Manager" = the MenuManager.
    /// With an Argument the overload taking one string is called, without one the parameterless method.
    /// </summary>
    public class MenuItemAction
    {
        [XmlAttribute]
        public string Method { get; set; }

        [XmlAttribute]
        public string Target { get; set; }

        [XmlAttribute]
        public string Argument { get; set; }
    }

    public class MenuItem : AMenuItem
    {
        [XmlAttribute]
        public string Text { get; set; }

        public MenuItemAction Action { get; set; }

        internal override void Activate(MenuManager manager)
        {
            manager.Invoke(Action);
        }

        internal override void DrawValue(MenuManager manager, SpriteBatch spriteBatch, Color color, Rectangle area, bool selected)
        {
            manager.DrawText(spriteBatch, Text, area, ForeColor, 0.5f);
        }
    }

    public class Button : MenuItem
    {
    }
}
