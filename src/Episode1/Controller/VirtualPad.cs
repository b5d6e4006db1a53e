namespace BrariTro.Episode1.Controller
{
    /// <summary>
    /// Bits of a VirtualGamepadState.
    /// </summary>
    public enum VirtualPad
    {
        JUMP = 0,
        LEFT = 1,
        DUCK = 2,
        RIGHT = 3,
        ATTACK = 4,
        BLOCK = 5
    }
}
