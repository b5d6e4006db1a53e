/*
 * Short-valued behaviour codes for AI nodes, covering turning back, jumps and passes, and the
 * fresh, open and closed marks of a node during traversal.
 */
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Controller.AI
{
    public enum NodeBahaviour : short
    {
        TurnBack = 0x000,
        Jump = 0x00F,
        JumpLeft = 0x01F,
        JumpRight = 0x03F,
        JumpLeftPass = 0x05F,
        JumpRightPass = 0x07F,
        Pass = 0xF00,
        PassLeft = 0xF10,
        PassRight = 0xF30,
    }

    public enum TraversalState : byte
    {
        Fresh,
        Open,
        Closed
    }
}
