using BrariTro.Episode1.Levels;

namespace BrariTro.Episode1.Controller
{
    /// <summary>
    /// actions status of the player's controller
    /// </summary>
    public class ActionsStatus
    {
        #region Actions description
        /// <summary>
        /// the character is attacking with the sword
        /// </summary>
        public bool Attacking;
        /// <summary>
        /// the character is moving
        /// </summary>
        public bool Moving;
        /// <summary>
        /// we are pressed the attack button, the sword back on hit position
        /// </summary>
        public bool AttackStarting;
        /// <summary>
        /// the attack button is released, but the attack is still not finished, o we should continue and finalize the attack
        /// </summary>
        public bool AttackEnding;
        /// <summary>
        /// if true, we are attacking with RIGHT HAND
        /// </summary>
        public bool AttackRightHand;
        /// <summary>
        /// the character is shield blocking
        /// </summary>
        public bool Blocking;
        /// <summary>
        /// the character is stunned and can't act.
        /// </summary>
        public bool Stunned;
        /// <summary>
        /// idle state
        /// </summary>
        public bool Idle;
        /// <summary>
        /// when true the embedded player is Waiting For Jump Release state
        /// </summary>
        public bool WaitingForJumpRelease;
        public bool WaitingForAttackRelease;
        #endregion
        #region properties
        /// <summary>
        /// flag used to control the attack, in order to avoid spamming attack button
        /// </summary>
        public double TimeToAttackWithOherHand;

        /// <summary>
        /// flag used to control the jump, in order to avoid delays when jumping
        /// </summary>
        public double TimeToNextJump;

        /// <summary>
        /// current left/right movement status of the character
        /// </summary>
        public MovementStatus Movement;

        /// <summary>
        /// time remaining to stop motion
        /// </summary>
        public int MovementReleaseDebounce = 0;

        /// <summary>
        /// Set to 1.5 by ResetStunnedTime.
        /// </summary>
        public double StunnedTime;

        public float AttackProgress;

        /// <summary>
        /// Debounce counterpart of MovementReleaseDebounce for the block; starts at zero.
        /// </summary>
        public int BlockReleaseDebaunce = 0;

        public bool Flying = false;

        /// <summary>
        /// No power-up at start, with no time left and nothing newly gained.
        /// </summary>
        public PowerUpType PowerUpEffect = PowerUpType.None;
        public double PowerUpTime = 0;
        public bool NewPowerUp = false;
        public bool InBlock;
        public bool InCrouch;
        public bool MiniJumping;
        public bool Freefalling;
        #endregion
        /// <summary>
        /// Starts still and right-handed; every other flag starts false and every timer at zero.
        /// </summary>
        public ActionsStatus()
        {
            Movement = MovementStatus.Still;
            Moving = false;
            AttackRightHand = true;
        }
        
        /// <summary>
        /// Reset TimeToAttackWithOherHand
        /// </summary>
        public void ResetTimeToAttackWithOherHand()
        {
            // Always restarts from the full 0.5, discarding any time still left.
            this.TimeToAttackWithOherHand = 0.5;
        }

        /// <summary>
        /// Reset TimeToNextJump
        /// </summary>
        public void ResetTimeToNextJump()
        {
            // Always restarts from the full 0.3, discarding any time still left.
            this.TimeToNextJump = 0.3;
        }

        /// <summary>
        /// Reset time for standing still after the hit.
        /// </summary>
        public void ResetStunnedTime()
        {
            // Always restarts from the full 1.5, discarding any stun time still left.
            this.StunnedTime = 1.5;
        }
    }
}
