/*
 * Game component whose world placement can be recomputed and whose configured content can be
 * reloaded from a content manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrariTro.Episode1.Components
{
    public interface IConfigComponent : IGameComponent
    {
        void UpdateWorld();
        void ReloadConfig(ContentManager content);
    }
}
