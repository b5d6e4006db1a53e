/*
 * Contract for an object that sets itself up using a game's component collection.
 */
using Microsoft.Xna.Framework;

namespace BrariTro.Components
{
    public interface IExternalInitilizer
    {
        void Initialize(GameComponentCollection components);
    }
}
