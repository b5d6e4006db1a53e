/*
 * Byte-sized set of the six virtual gamepad buttons: four directions, attack and defence.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace BrariTro.Controller
{
    public enum VirtualGamepadButtons : byte
    {
        Up, Left, Down, Right,
        Attack, Defence
    }
}
