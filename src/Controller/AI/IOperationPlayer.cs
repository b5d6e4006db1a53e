/*
 * Command surface for driving a character: stop, move, duck, jump (optionally toward a platform
 * edge), defend and attack, with resets for attack and vertical motion, plus read-only flags for
 * direction, punch, defence and turning back.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace BrariTro.Controller.AI
{
    public interface IOperationPlayer
    {
        void Stop();

        void GoRight();

        void GoLeft();

        void Duck();

        void JumpLeft(Episode1.Levels.PlatformEdge pe);

        void JumpRight(Episode1.Levels.PlatformEdge pe);

        void Jump();

        void Defence();

        void Attack();


        void ResetAttack();

        bool Right { get; }

        bool Left { get; }

        bool Punch { get; }

        bool Defending { get; }

        bool TurningBack { get; }

        void ResetVertical();
    }
}
