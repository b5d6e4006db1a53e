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

                if (desiredPlatform.HasValue)
                {
                    if (pos.Y - 0.05 > desiredPlatform.Value.Left.Y)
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
            last = actual;
        }

        public override void Dispose()
        { }

        public void Stop() //move operations
        {
            SetState(false, 1);
            SetState(false, 3);
        }

        public void GoRight()
        {
            SetState(true, 3);
            SetState(false, 1);
        }

        public void GoLeft()
        {
            SetState(false, 3);
            SetState(true, 1);
        }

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
            SetState(true, 5);
            SetState(false, 4);
        }

        public void Attack()
        {
            SetState(false, 5);
            SetState(true, 4);
        }

        public void Duck()
        {
            SetState(false, 0);
            SetState(true, 2);
        }

        public void ResetVertical()
        {
            SetState(false, 2);
            SetState(false, 0);
        }

        public void Jump()
        {
            Stop();
            JumpUnchecked();
        }

        protected  void JumpUnchecked()
        {
            SetState(true, 0);
            SetState(false, 2);
        }

        public void ResetAttack()
        {
            ResetVertical();
            SetState(false, 5);
            SetState(false, 4);
        }

        public bool Right
        {
            get { return last[3]; }
        }

        public bool Left
        {
            get {
            
                return last[1]; }
        }

        public bool Punch
        {
            get { return last[4]; }
        }

        public bool Defending
        {
            get { return last[5]; }
        }

        public bool Down
        {
            get { return last[2]; }
        }

        public bool TurningBack
        {
            get
            {
                return (last[1] && actual[3]) || (last[3] && actual[1]);
            }
        }
    }

}
