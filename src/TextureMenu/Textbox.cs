/*
 * Holds an editable line of text: while it is the selected item, MenuManager appends typed
 * characters and Backspace removes the last one. DrawValue draws an inset box with the text and
 * adds an underscore as a cursor while selected.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// One line of text; typing edits it while it is selected (MenuManager.HandleText, Backspace).
    /// </summary>
    public class Textbox : AMenuItem
    {
        [XmlAttribute]
        public string Text { get; set; } = string.Empty;

        internal override void DrawValue(MenuManager manager, SpriteBatch spriteBatch, Color color, Rectangle area, bool selected)
        {
            // Insets the field by 4 reference units on each side of the item's value area.
            var field = new Rectangle(area.X + 4, area.Y + 4, area.Width - 8, area.Height - 8);
            manager.DrawBox(spriteBatch, field, MenuManager.FieldFill, MenuManager.ItemBorder);
            manager.DrawText(spriteBatch, selected ? Text + "_" : Text, field, ForeColor, 0f);
        }
    }
}
