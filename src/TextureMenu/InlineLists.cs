using System.Collections.Generic;
using System.Xml.Serialization;
using BrariTro.Episode1.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A list changed in place with Left/Right (wrapping at both ends). It remembers the value last applied and goes
    /// back to it when its menu is left with Back.
    /// </summary>
    public interface IInlineList
    {
        void SettingsApplied();
    }

    /// <summary>
    /// The selection of an inline list of options: changed with wrap-around, remembered when applied, restored on Back.
    /// </summary>
    public abstract class AInlineList<T> : AMenuItem, IInlineList
    {
        private int? appliedIndex;

        [XmlAttribute]
        public int SelectedIndex { get; set; }

        /// <summary>The selected option; setting a value that is not an option leaves the selection.</summary>
        [XmlIgnore]
        public T SelectedValue
        {
            get { return Items[SelectedIndex]; }
            set
            {
                int index = Items.IndexOf(value);
                if (index >= 0)
                {
                    SelectedIndex = index;
                }
            }
        }

        internal abstract List<T> Items { get; }

        public void SettingsApplied()
        {
            appliedIndex = SelectedIndex;
        }

        internal override void Change(int step)
        {
            if (Items.Count > 0)
            {
                SelectedIndex = (SelectedIndex + step + Items.Count) % Items.Count;
            }
        }

        /// <summary>Back to the applied value; a list that was never applied keeps its selection.</summary>
        internal override void Restore()
        {
            if (appliedIndex.HasValue)
            {
                SelectedIndex = appliedIndex.Value;
            }
        }
    }

    public class InlineStringList : AInlineList<string>
    {
        /// <summary>Invoked after the selection changes (the game type list reconfigures the new game menu).</summary>
        public MenuItemAction Action { get; set; }

        [XmlElement("Option")]
        public List<string> Options { get; set; } = new List<string>();

        internal override List<string> Items
        {
            get { return Options; }
        }

        internal override void DrawValue(MenuManager manager, SpriteBatch spriteBatch, Color color, Rectangle area, bool selected)
        {
            if (Options.Count > 0)
            {
                manager.DrawText(spriteBatch, "<  " + SelectedValue + "  >", area, ForeColor, 0.5f);
            }
        }
    }

    /// <summary>
    /// Model presets (assigned by the game); draws the selected preset's Preview and its ModelName.
    /// </summary>
    public class InlineTextureList : AInlineList<ModelPreset>
    {
        [XmlIgnore]
        public List<ModelPreset> Options { get; set; } = new List<ModelPreset>();

        internal override List<ModelPreset> Items
        {
            get { return Options; }
        }

        internal override void DrawValue(MenuManager manager, SpriteBatch spriteBatch, Color color, Rectangle area, bool selected)
        {
            if (Options.Count > 0)
            {
                ModelPreset preset = SelectedValue;
                int line = manager.NormalFont.LineSpacing + 8;
                if (preset.Preview != null)
                {
                    manager.DrawFitted(spriteBatch, preset.Preview, new Rectangle(area.X + 8, area.Y + 8, area.Width - 16, area.Height - line - 8), color);
                }
                var row = new Rectangle(area.X, area.Bottom - line, area.Width, line);
                manager.DrawText(spriteBatch, "<", row, ForeColor, 0f);
                manager.DrawText(spriteBatch, ">", row, ForeColor, 1f);
                manager.DrawText(spriteBatch, preset.ModelName, new Rectangle(row.X + 20, row.Y, row.Width - 40, line), ForeColor, 0.5f);
            }
        }
    }
}
