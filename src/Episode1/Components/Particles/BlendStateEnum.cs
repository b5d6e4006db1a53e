/*
 * Names the stock XNA blend states, plus Other for any other blend state.
 */
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Particles
{
    public enum BlendStateEnum
    {
        Additive,
        AlphaBlend,
        NonPremultiplied,
        Opaque,
        Other
    }
}
