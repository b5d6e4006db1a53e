/*
 * Decides frame by frame whether the AI player ducks. It does this by throwing the Dice against a
 * piecewise linear curve evaluated at the counter duckCycles. Load builds the curve from the frame
 * count fp and the fields below, and FromGene overwrites those fields and calls Load again. The
 * counter carries over between Alter calls, so one instance serves one player.
 */
using BrariTro.Episode1.Components;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using AForge;
using AForge.Fuzzy;
using Point = AForge.Point;

namespace BrariTro.Controller.AI
{
    class DuckAlterer : IBehaviourAlterer
    {
        PiecewiseLinearFunction shouldDuck;
        Dice dice;
        int duckCycles = 0;
        
        /// <summary>
        /// Heights of the second to fifth curve points; the first point is fixed at 0.
        /// </summary>
        float[] chances =    new[] { 0.5f, 0.5f, 0.30f, 0f};

        int fpduck = 4;
        int noDuck = 2;
        int partialDuck = 1;   

        public DuckAlterer(int fp, Dice d = null)
        {
            dice = d != null ? d : new Dice();
            Load(fp);
        }

        private void Load(int fp)
        {
            // Integer arithmetic: with fp 7 and fpduck 4 this is 14 + 2 = 16, so the default
            // points are (2,0), (3,0.5), (14,0.5), (16,0.3) and (28,0).
            int midPoint = fp*fpduck/2 + fp/3;
            
            Point[] recDucklin =
                {
                    new Point(noDuck, 0),
                    new Point((noDuck + partialDuck), chances[0]),
                    new Point((fp*fpduck/2), chances[1]),
                    new Point(midPoint, chances[2]),
                    new Point((fpduck)*fp, chances[3])
                };
            shouldDuck = new PiecewiseLinearFunction(recDucklin);
        }

        public bool Alter(IOperationPlayer player, Vector2 charPos, PlayableCharacter character, BrariTro.Episode1.GameBrariTro game)
        {
            if (dice.Defuzzify(shouldDuck, duckCycles))
            {
                player.Duck();
                // After a duck the counter becomes fpduck and is decremented below, so with the
                // default 4 the next call reads the curve at 3, a 0.5 chance.
                duckCycles = fpduck;
            }
            else
            {
                player.ResetVertical();
                duckCycles += 2; // one cycle more without a duck, once the count down below has run
            }
            duckCycles--;
            // With an fpduck of 1 the counter reaches zero in the same call as the duck, so the
            // duck is released at once.
            if(duckCycles == 0)
                player.ResetVertical();
            
            return true;
        }

        public void Test()
        {
            
        }

        /// <summary>
        /// The curve is rebuilt with the gene's FightFP, not the fp given to the constructor.
        /// </summary>
        public IBehaviourAlterer FromGene(BitGene g)
        {
            chances[0] = g.DuckChance0;
            chances[1] = g.DuckChance1;
            chances[2] = g.DuckChance2;
            chances[3] = g.DuckChance3;
            
            fpduck = g.DuckFP;
            noDuck = g.DuckNo;
            partialDuck = g.DuckPartial;
            
            Load(g.FightFP);
            return this;
        }
    }
}
