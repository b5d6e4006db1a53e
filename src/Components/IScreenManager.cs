/*
 * Contract for a screen manager that is driven by separate update and draw calls, each given a
 * GameTime.
 */
using Microsoft.Xna.Framework;

namespace BrariTro.Components
{
    public interface IScreenManager
    {
        void Update(GameTime gt);
        void Draw(GameTime gt);
    }
}
