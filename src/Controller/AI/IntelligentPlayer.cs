/*
 * Computer-controlled player that drives its virtual pad through a chain of behaviour alterers
 * configured from one BitGene. Each Update runs the alterers in order and stops at the first that
 * returns false, so earlier entries take priority. For example, a jump in progress in
 * JumpUpAlterer keeps the ones after it from running. The alterers steer through the
 * IOperationPlayer methods below, which set buttons in actual, while the properties read last, the
 * buttons as left at the end of the previous Update.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace BrariTro.Controller.AI
{
    public class IntelligentPlayer : APlayer, IOperationPlayer
    {
        public static int fp=6;
        public static int IteratorPositions { get; set; }

        private PlayableCharacter character;
        PlatformEdge? desiredPlatform = null;


        IEnumerable<IBehaviourAlterer> alterers;

        BrariTro.Episode1.GameBrariTro game;
        public IntelligentPlayer(string name, PlayableCharacter character, BrariTro.Episode1.GameBrariTro game, BitGene difficulty)
            : base(name)
        {
            this.character = character;
            this.game = game;

            // One Dice is shared by the fight, stagnation and side-jump alterers; the platform
            // alterer gets null and creates its own.
            var d = new Dice();
            
                     
            
                        alterers =
            new IBehaviourAlterer[]
                {

                    new FightAlterer(d).FromGene(difficulty),
                    new JumpUpAlterer().FromGene(difficulty),
                    new StagnationAlterer(d).FromGene(difficulty),
                    new BrariTro.Episode1.Controller.AI.InTheAirMovement().FromGene(difficulty),
                    new PlatformAlterer(null).FromGene(difficulty),
                    new SideJumpAlterer(d).FromGene(difficulty)
                };
        }

        /// <summary>
        /// Reconfigures the existing alterers in place; each shown FromGene returns its own
        /// instance, so the list needs no rebuilding.
        /// </summary>
        public void ChangeDifficulty(BitGene difficulty)
        {
          foreach (var item in  alterers)
	        {
                    item.FromGene(difficulty);
	        }
        }

        public override void Update()
        {
            if (character.Enabled)
            {
                Vector2 pos = character.Position;

                // After JumpLeft or JumpRight, the alterers are skipped while the character's Y is
                // still more than 0.05 beyond the target edge's left Y and it is not standing on
                // that edge; once either no longer holds, the target is dropped.
                if (desiredPlatform.HasValue)
                {
                    if (pos.Y - 0.05 > desiredPlatform.Value.Left.Y && (character.Platform == null || character.Platform.edge != desiredPlatform.Value))
                    {
                        return;
                    }
                    else
                        desiredPlatform = null;
                }

                foreach (var item in alterers)
                {
                    if (!item.Alter(this, pos, character, game))
                        break;
                }
            }
            // Update does not call the base method, so actual is never reset to default: buttons
            // stay set from frame to frame until an alterer changes them.
            last = actual;
        }

        public override void Dispose()
        { }

        /// <summary>
        /// Releases both directions; the vertical and attack buttons are left as they are.
        /// </summary>
        public void Stop() //move operations
        {
            SetState(false, (int)VirtualPad.LEFT);
            SetState(false, (int)VirtualPad.RIGHT);
        }

        public void GoRight()
        {
            SetState(true, (int)VirtualPad.RIGHT);
            SetState(false, (int)VirtualPad.LEFT);
        }

        public void GoLeft()
        {
            SetState(false, (int)VirtualPad.RIGHT);
            SetState(true, (int)VirtualPad.LEFT);
        }

        /// <summary>
        /// Records the target for Update's wait, presses jump and steers left in the same frame.
        /// </summary>
        public void JumpLeft(PlatformEdge pe)
        {
            desiredPlatform = pe;
            JumpUnchecked();
            GoLeft();
        }

        public void JumpRight(PlatformEdge pe)
        {
            desiredPlatform = pe;
            JumpUnchecked();
            GoRight();
        }

        public void Defence()
        {
            SetState(true, (int)VirtualPad.BLOCK);
            SetState(false, (int)VirtualPad.ATTACK);
        }

        public void Attack()
        {
            SetState(false, (int)VirtualPad.BLOCK);
            SetState(true, (int)VirtualPad.ATTACK);
        }

        /// <summary>
        /// Duck and jump exclude each other, just as JumpUnchecked does the reverse.
        /// </summary>
        public void Duck()
        {
            SetState(false, (int)VirtualPad.JUMP);
            SetState(true, (int)VirtualPad.DUCK);
        }

        public void ResetVertical()
        {
            SetState(false, (int)VirtualPad.DUCK);
            SetState(false, (int)VirtualPad.JUMP);
        }

        /// <summary>
        /// A standing jump: horizontal movement is released first, unlike JumpLeft and JumpRight.
        /// </summary>
        public void Jump()
        {
            Stop();
            JumpUnchecked();
        }

        protected  void JumpUnchecked()
        {
            SetState(true, (int)VirtualPad.JUMP);
            SetState(false, (int)VirtualPad.DUCK);
        }

        /// <summary>
        /// Also releases duck and jump, which is how FightAlterer ends a duck when it leaves a
        /// fight.
        /// </summary>
        public void ResetAttack()
        {
            ResetVertical();
            SetState(false, (int)VirtualPad.BLOCK);
            SetState(false, (int)VirtualPad.ATTACK);
        }

        public bool Right
        {
            get { return last[(int)VirtualPad.RIGHT]; }
        }

        public bool Left
        {
            get {
            
                return last[(int)VirtualPad.LEFT]; }
        }

        public bool Punch
        {
            get { return last[(int)VirtualPad.ATTACK]; }
        }

        public bool Defending
        {
            get { return last[(int)VirtualPad.BLOCK]; }
        }

        public bool Down
        {
            get { return last[(int)VirtualPad.DUCK]; }
        }

        /// <summary>
        /// True on the frame the pad switches from one direction in last to the opposite one in
        /// actual.
        /// </summary>
        public bool TurningBack
        {
            get
            {
                return (last[(int)VirtualPad.LEFT] && actual[(int)VirtualPad.RIGHT]) || (last[(int)VirtualPad.RIGHT] && actual[(int)VirtualPad.LEFT]);
            }
        }
    }

}
