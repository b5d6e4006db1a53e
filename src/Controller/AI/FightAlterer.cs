/*
 * Decides whether the AI player closes in on and fights the nearest opponent, and when it punches.
 * Alter finds that opponent with Filter, throws the Dice against shouldFight at its distance and
 * moves toward it. It then throws against shouldPunch at the fight counter modulo fp to attack,
 * block or release, and hands the frame to a DuckAlterer. Load builds both curves and the
 * DuckAlterer, then multiplies fp by fpMul, so fp must be reset before each Load, as FromGene
 * does.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Levels;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using AForge;
using AForge.Fuzzy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Point = AForge.Point;

namespace BrariTro.Controller.AI
{
    class FightAlterer : IBehaviourAlterer
    {
        PiecewiseLinearFunction shouldFight;
        PiecewiseLinearFunction shouldPunch;
        DuckAlterer duck;

        Dice dice;

        int fightCycles = 0;

        /// <summary>
        /// Opponents whose vertical gap exceeds this are ignored by Filter.
        /// </summary>
        float maxYdist = 0.25f;

        int fp = 7;
        int fpMul = 3;
        int fpFirst = 2;
        bool defence = false;
        //opponents distance distribution      
         float[] fightDist = {0.05f, 0.4768700f, 0.5f};
        
        
        

        public FightAlterer(Dice d = null)
        {
            dice = d != null ? d : new Dice();
            Load();
        }

        private void Load()
        {
                // With the default widths the points are (0,0.9), (0.05,1), (0.52687,1) and
                // (1.02687,0); an opponent 0.8 away is fought with a chance of about 0.45.
                Point[] recFight = //enemies distance where you are gonna stop and fight
                {
                    new Point(0, 0.9f),
                    new Point(fightDist[0], 1),
                    new Point(fightDist[0] + fightDist[1], 1),
                    new Point(fightDist[0] + fightDist[1] + fightDist[2], 0)
                };
                shouldFight = new PiecewiseLinearFunction(recFight);
             

                // These points and the duck helper use fp before it is multiplied: with fp 7 and
                // fpFirst 2 they are (0,0.5), (2,1), (6,1), (7,0.5), (8,0), while the counter is
                // taken modulo 21.
                Point[] recPunch = //punch probability before opponents arm stretch
                {
                    new Point(0, 0.5f),
                    new Point(fpFirst, 1f),
                    new Point(fp - 1, 1f),                    
                    new Point(fp, 0.5f),               
                    new Point(fp + 1, 0)
                };


                shouldPunch = new PiecewiseLinearFunction(recPunch);
                
                // The DuckAlterer gets null, so it creates its own Dice instead of sharing this
                // one.
                duck = new DuckAlterer(fp, null);
                                     
                fp *= fpMul;            
        }

        public bool Alter(IOperationPlayer player, Vector2 charPos, PlayableCharacter character, BrariTro.Episode1.GameBrariTro game)
        {
            float dist = float.PositiveInfinity;
            PlayableCharacter found = null;

            //get opponent
            //one lost in a fight (a duck lowers the torso out of reach) ends the fight below
            if (!Filter(game.characters.Values.Where(pc => pc.Name != character.Name && pc.FadeOut > 0), charPos, ref found, ref dist) && fightCycles == 0)
                return true;

            //decide if you gonna stop and fight or run to opponent
            if (!dice.Defuzzify(shouldFight, dist))
            {
                // A failed throw ends the fight: the counter restarts, and ResetAttack also
                // releases duck and jump.
                fightCycles = 0;
                player.ResetAttack();
                return true;
            }
            
            //run
            if (found.Position.X > charPos.X)
                player.GoRight();
            else 
                player.GoLeft();

            // Counts the frames of the current fight; the remainder after fp places the frame on
            // the punch curve.
            fightCycles++;                       
            if(dice.Defuzzify(shouldPunch, fightCycles%fp))
                player.Attack();
            else                 
                if(defence)            
                    player.Defence();
            else
                    player.ResetAttack();
            // The duck result is ignored, and this alterer always returns true so the later
            // alterers in the chain still run.
            duck.Alter(player, charPos, character, game);

            return true;
        }

        
        /// <summary>
        /// Keeps the closest candidate by straight-line distance among those within maxYdist
        /// vertically; found is left untouched and false is returned when none qualifies.
        /// </summary>
        private bool Filter(IEnumerable<PlayableCharacter> characters, Vector2 pos, ref PlayableCharacter found, ref float dist)
        {
            dist = float.PositiveInfinity;
            foreach (PlayableCharacter pc in characters)
            {                        
                var  ydist = Math.Abs(pc.Position.Y - pos.Y);
                var distance = Vector2.Distance(pc.Position, pos);
                if (distance < dist && ydist <= maxYdist)
                {
                    found = pc;
                    dist = distance;
                }
            }
            return dist != float.PositiveInfinity;
        }

        public void Test()
        {
            throw new NotImplementedException();
        }

        public IBehaviourAlterer FromGene(BitGene gen)
        {
            this.maxYdist = gen.FightMaxYdist;
            this.fp = gen.FightFP;
            this.fpMul = gen.FightFPmul;
            this.fpFirst = gen.FightFPfirst;
            this.defence = gen.Defence;
            this.fightDist[0] = gen.FightDist0;
            this.fightDist[1] = gen.FightDist1;
            this.fightDist[2] = gen.FightDist2;

            Load();
            return this;
        }

        
    }
}
