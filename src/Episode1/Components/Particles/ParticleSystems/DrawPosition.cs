/*
 * Draw layer for a particle system, placed relative to fluid, background items, platforms and
 * characters.
 */
namespace BrariTro.Episode1.Components.Particles.ParticleSystems
{
    public enum DrawPosition
    {
        BeforeFluid,
        BeforeBackgroundItems,
        BeforePlatforms,
        BeforeCharacters,
        AfterCharacters,
    }
}
