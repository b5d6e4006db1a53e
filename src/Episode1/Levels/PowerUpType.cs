/*
 * Power-up kinds: None is zero and the six effects follow it, which matches PowerUp's
 * random.Next(6) + 1 draw.
 */
namespace BrariTro.Episode1.Levels
{
    public enum PowerUpType
    {
        None,
        SuperSpeed,
        SlowSpeed,
        SuperJump,
        ControlSwitch,
        Invisibility,
        SuperPunch
    }
}
