/*
 * Moves a selection through Options one step per Left or Right press (Change calls TraverseItems)
 * and slides a window of lineCount rows so the selected line stays inside it. LoadContent sizes
 * that window from the item height and the font's line spacing. DrawValue paints only the rows in
 * the window and shows SelectedIndex in gold while the item itself is selected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.TextureMenu
{
    /// <summary>
    /// A scrolled window of text lines. Options is filled from network threads, so it is drawn by index.
    /// </summary>
    public class ListView : AMenuItem
    {
        /// <summary>
        /// Index of the top visible option; after each traversal SelectedIndex lies in
        /// firstLine..firstLine+lineCount-1.
        /// </summary>
        private int firstLine;
        private int lineCount = 1;

        public List<string> Options { get; set; } = new List<string>();

        public int SelectedIndex { get; set; }

        /// <summary>
        /// Moves SelectedIndex by count (kept within Options) and scrolls so that it stays visible.
        /// </summary>
        public void TraverseItems(int count)
        {
            // Clamps to 0..Count-1; with Options empty, Min gives -1 and Max lifts it to 0. E.g.
            // SelectedIndex 2 and count -5 with 5 options gives 0.
            SelectedIndex = Math.Max(0, Math.Min(SelectedIndex + count, Options.Count - 1));
            if (SelectedIndex < firstLine)
            {
                firstLine = SelectedIndex;
            }
            else if (SelectedIndex >= firstLine + lineCount)
            {
                // Scrolls down just far enough that the selection becomes the last visible row:
                // lineCount 4 and SelectedIndex 6 give firstLine 3.
                firstLine = SelectedIndex - lineCount + 1;
            }
        }

        internal override void LoadContent(ContentManager content, MenuManager manager)
        {
            // Removes the 8 units of vertical padding used by DrawValue and keeps at least one
            // line. E.g. Height 100 and LineSpacing 20 give 92 / 20 = 4 lines.
            lineCount = Math.Max(1, (Height - 8) / manager.NormalFont.LineSpacing);
        }

        internal override void Change(int step)
        {
            TraverseItems(step);
        }

        internal override void Activate(MenuManager manager)
        {
        }

        internal override void DrawValue(MenuManager manager, SpriteBatch spriteBatch, Color color, Rectangle area, bool selected)
        {
            int line = manager.NormalFont.LineSpacing;
            // Also bounded by Options.Count, so a window reaching past the end draws only the
            // lines that exist.
            for (int i = firstLine; i < firstLine + lineCount && i < Options.Count; i++)
            {
                var row = new Rectangle(area.X, area.Y + 4 + (i - firstLine) * line, area.Width, line);
                manager.DrawText(spriteBatch, Options[i], row, selected && i == SelectedIndex ? Color.Gold : ForeColor, 0f);
            }
        }
    }
}
