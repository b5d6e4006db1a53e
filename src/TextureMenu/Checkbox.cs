/*
 * A menu item holding a boolean. It draws a filled or empty square, and any Left or Right step
 * toggles the value.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    public class Checkbox : AMenuItem
    {
        private bool isChecked;

        [XmlAttribute]
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // The event fires only on a real change. Assigning the current value, including
                // the default false from XML, raises nothing.
                if (isChecked != value)
                {
                    isChecked = value;
                    CheckedChanged?.Invoke(this);
                }
            }
        }

        public event Action<Checkbox> CheckedChanged;

        internal override void Change(int step)
        {
            // The step's sign is ignored, so Left and Right both toggle.
            IsChecked = !IsChecked;
        }

        internal override void DrawValue(MenuManager manager, SpriteBatch spriteBatch, Color color, Rectangle area, bool selected)
        {
            // The square is the item's height minus 14, placed 7 pixels down. For a height of 40,
            // that is a 26x26 box centred vertically in the item.
            int side = Height - 14;
            var box = new Rectangle(area.X + 8, area.Y + 7, side, side);
            manager.DrawBox(spriteBatch, box, IsChecked ? MenuManager.CheckFill : MenuManager.FieldFill, ForeColor);
        }
    }
}
