/*
 * Feeds one gamepad into the virtual pad state. Each update reads the pad for the player's index.
 * The D-pad or left-stick directions map to moving, jumping and ducking, and the face buttons or
 * triggers map to attack and block. The pad has no saved configuration, so Dispose does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace BrariTro.Episode1.Controller
{
    class LocalXboxPlayer : APlayer
    {


        GamePadState ActualState;

        PlayerIndex index;
        private int id;

        public LocalXboxPlayer(String Name, int playerID)
            : base(Name)
        {
            id = playerID;
            // Ids outside 0 to 3 leave index at PlayerIndex.One.
            if (playerID >= 0 && playerID <= 3)
            {
                index = (PlayerIndex)playerID;
            }
        }

        public override void Update()
        {
            base.Update();
            ActualState = GamePad.GetState(index);
            // A disconnected pad returns before any SetState call, so the previous states stay as
            // they were.
            if (!ActualState.IsConnected)
                return;
            // Each virtual button counts as pressed when either of its two inputs is down.
            bool moveLeft = ActualState.IsButtonDown(Buttons.DPadLeft) || ActualState.IsButtonDown(Buttons.LeftThumbstickLeft);
            SetState(moveLeft, (int)VirtualPad.LEFT);
            bool moveRight = ActualState.IsButtonDown(Buttons.DPadRight) || ActualState.IsButtonDown(Buttons.LeftThumbstickRight);
            SetState(moveRight, (int)VirtualPad.RIGHT);
            bool jump = ActualState.IsButtonDown(Buttons.DPadUp) || ActualState.IsButtonDown(Buttons.LeftThumbstickUp);
            SetState(jump, (int)VirtualPad.JUMP);
            bool duck = ActualState.IsButtonDown(Buttons.DPadDown) || ActualState.IsButtonDown(Buttons.LeftThumbstickDown);
            SetState(duck, (int)VirtualPad.DUCK);
            bool action = ActualState.IsButtonDown(Buttons.A) || ActualState.IsButtonDown(Buttons.RightTrigger);
            SetState(action, (int)VirtualPad.ATTACK);
            bool defence = ActualState.IsButtonDown(Buttons.B) || ActualState.IsButtonDown(Buttons.LeftTrigger);
            SetState(defence, (int)VirtualPad.BLOCK);
        }

        public override void Dispose()
        {
        }
    }
}
