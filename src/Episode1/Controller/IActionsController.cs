/*
 * Contract for a character's action controller: Update takes the game time, and there is one
 * Process method for each basic action (attack, block, duck, idle, jump, movement) and one for
 * each power-up effect (control switch, invisibility, slow speed, super jump, super punch, super
 * speed). SetPowerUp picks an effect, PowerUpTime holds its time, ResetEffects clears effects,
 * WithinJumpAngle reports a jump-angle check, and Status exposes the controller's ActionsStatus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BrariTro.Controller.AI;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using BrariTro.Controller;
using BrariTro.Episode1.Levels;
using FarseerPhysics.Dynamics.Joints;
using BrariTro.Episode1.Components;
using BrariTro.Components;

namespace BrariTro.Episode1.Controller
{
    public interface IActionsController
    {
        void ProcessAttack(GameTime time);
        void ProcessBlock(GameTime time);
        void ProcessControlSwitch();
        void ProcessDuck(GameTime time);
        void ProcessIdle(GameTime time);
        void ProcessInvisibility();
        void ProcessJump(GameTime time);
        void ProcessMovement(GameTime time);
        void ProcessSlowSpeed();
        void ProcessSuperJump();
        void ProcessSuperPunch();
        void ProcessSuperSpeed();
        void ResetEffects();
        void Update(GameTime time);
        bool WithinJumpAngle();

        double PowerUpTime { get; set; }
        ActionsStatus Status { get; }

        void SetPowerUp(PowerUpType type);
    }
}
