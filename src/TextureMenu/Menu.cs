/*
 * Holds one screen read from XML, and LoadContent must run first because Draw, ItemAt and the
 * content of the items use the manager it stores. MoveSelection, ItemAt and the Selected property
 * only treat visible and enabled items as usable. Select raises MenuItemDeactivated for the item
 * that loses the selection. Draw stacks the background, the title, images, the menu items and then
 * the labels. MenuManager calls OnActivated and OnDeactivated when it switches screens.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A screen of the menu: selectable MenuItems (in navigation order) and InactiveItems (labels and images).
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// The title band in the 800x480 reference layout; MenuManager.DrawText converts it to
        /// screen pixels.
        /// </summary>
        private static readonly Rectangle TitleArea = new Rectangle(0, 6, 800, 44);

        private MenuManager manager;
        private Texture2D background;

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>Content name of a texture stretched over the whole screen.</summary>
        [XmlAttribute]
        public string Background { get; set; }

        /// <summary>
        /// Each XmlArrayItem maps an element name to a concrete subclass, so one XML list can mix
        /// item kinds; a kind not listed here cannot be read.
        /// </summary>
        [XmlArrayItem(typeof(MenuItem)), XmlArrayItem(typeof(Button)), XmlArrayItem(typeof(Checkbox)), XmlArrayItem(typeof(Textbox)),
         XmlArrayItem(typeof(ListView)), XmlArrayItem(typeof(InlineStringList)), XmlArrayItem(typeof(InlineTextureList))]
        public List<AMenuItem> MenuItems { get; set; } = new List<AMenuItem>();

        [XmlArrayItem(typeof(Label)), XmlArrayItem(typeof(ImageItem))]
        public List<ADisplayable> InactiveItems { get; set; } = new List<ADisplayable>();

        /// <summary>
        /// Index into MenuItems; it may point at a hidden or disabled item, and Selected then
        /// reports null.
        /// </summary>
        public int SelectedItem { get; set; }

        [XmlIgnore]
        public bool ContentLoaded { get; private set; }

        public event EventHandler MenuActivated;
        public event EventHandler MenuDeactivated;
        public event Action<AMenuItem> MenuItemDeactivated;

        /// <summary>The selected item if it can be used (visible and enabled), otherwise null.</summary>
        internal AMenuItem Selected
        {
            get
            {
                // An out-of-range index, including any index into an empty MenuItems, gives null
                // instead of an exception.
                if (SelectedItem < 0 || SelectedItem >= MenuItems.Count)
                {
                    return null;
                }
                AMenuItem item = MenuItems[SelectedItem];
                return item.Visible && item.IsEnabled ? item : null;
            }
        }

        public void LoadContent(ContentManager content, MenuManager manager)
        {
            this.manager = manager;
            if (Background != null)
            {
                background = content.Load<Texture2D>(Background);
            }
            foreach (ADisplayable item in MenuItems)
            {
                item.LoadContent(content, manager);
            }
            foreach (ADisplayable item in InactiveItems)
            {
                item.LoadContent(content, manager);
            }
            ContentLoaded = true;
        }

        /// <summary>
        /// Draws the menu; call it between SpriteBatch.Begin and End. Labels are drawn over the items.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Color color)
        {
            if (background != null)
            {
                // Reference covers the whole 800x480 layout, so the texture is stretched over the
                // full back buffer.
                spriteBatch.Draw(background, manager.ToScreen(MenuManager.Reference), color);
            }
            manager.DrawText(spriteBatch, Title, TitleArea, Color.White, 0.5f, 1.6f);
            // This first pass draws the non-label inactive items (images) beneath the menu items;
            // the second pass after the loop puts the labels on top.
            DrawInactive(spriteBatch, color, false);
            for (int i = 0; i < MenuItems.Count; i++)
            {
                if (MenuItems[i].Visible)
                {
                    // The highlight needs both the selected index and an enabled item; the
                    // visibility check is done just above.
                    MenuItems[i].Draw(manager, spriteBatch, color, i == SelectedItem && MenuItems[i].IsEnabled);
                }
            }
            DrawInactive(spriteBatch, color, true);
        }

        private void DrawInactive(SpriteBatch spriteBatch, Color color, bool labels)
        {
            foreach (ADisplayable item in InactiveItems)
            {
                if (item.Visible && (item is Label) == labels)
                {
                    item.Draw(manager, spriteBatch, color, false);
                }
            }
        }

        /// <summary>
        /// Moves the selection by step over the visible and enabled items, wrapping around.
        /// </summary>
        internal void MoveSelection(int step)
        {
            int count = MenuItems.Count;
            for (int i = 1; i <= count; i++)
            {
                // The double modulo keeps the index non-negative for negative steps: count 5,
                // SelectedItem 0, step -1 and i=1 give ((-1)%5+5)%5 = 4. Letting i run up to count
                // tries every item once, ending on the current one; if none qualifies, the
                // selection stays where it is.
                int index = ((SelectedItem + step * i) % count + count) % count;
                if (MenuItems[index].Visible && MenuItems[index].IsEnabled)
                {
                    Select(index);
                    return;
                }
            }
        }

        internal void Select(int index)
        {
            if (index != SelectedItem)
            {
                // Read before SelectedItem changes, so the event reports the item that lost the
                // selection, and only when that item was usable.
                AMenuItem left = Selected;
                SelectedItem = index;
                if (left != null)
                {
                    MenuItemDeactivated?.Invoke(left);
                }
            }
        }

        /// <summary>Index of the visible and enabled item under a screen position, or -1.</summary>
        internal int ItemAt(Point position)
        {
            for (int i = 0; i < MenuItems.Count; i++)
            {
                AMenuItem item = MenuItems[i];
                // Bounds are in reference units, so they are converted to screen pixels before the
                // mouse position is tested; the first match in list order wins.
                if (item.Visible && item.IsEnabled && manager.ToScreen(item.Bounds).Contains(position))
                {
                    return i;
                }
            }
            return -1;
        }

        internal void OnActivated()
        {
            MenuActivated?.Invoke(this, EventArgs.Empty);
        }

        /// <param name="restore">left with Back: the inline lists go back to their applied values</param>
        internal void OnDeactivated(bool restore)
        {
            // restore is true when MenuManager.Back leaves this menu.
            if (restore)
            {
                foreach (AMenuItem item in MenuItems)
                {
                    item.Restore();
                }
            }
            // MenuItemDeactivated fires for the selected item before MenuDeactivated, so listeners
            // on the item run first.
            if (Selected != null)
            {
                MenuItemDeactivated?.Invoke(Selected);
            }
            MenuDeactivated?.Invoke(this, EventArgs.Empty);
        }
    }
}
