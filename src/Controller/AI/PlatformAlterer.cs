/*
 * Keeps the AI player from walking off the platform it stands on, or now and then lets it drop on
 * purpose. Alter takes the end of the platform the player is heading for and throws the Dice
 * against shouldTurn at the horizontal distance to it. On a hit it reverses direction, unless a
 * second throw against chanceToFallDown succeeds and a suitable edge exists on that side. In that
 * case it lets the character carry on for three calls. Load must run again after the fields
 * change, as FromGene does.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Levels;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using AForge;
using AForge.Fuzzy;
using System;
using System.Collections.Generic;
using Point = AForge.Point;

namespace BrariTro.Controller.AI
{
    class PlatformAlterer : IBehaviourAlterer
    {
        PiecewiseLinearFunction shouldTurn;
        Dice dice;

        /// <summary>
        /// chance holds the heights of the second and third curve points, distance the widths
        /// between the four points.
        /// </summary>
        float[] chance = { 1, 0.9f };
        float[] distance = { 0.12f, 0.06f, 0.06f };

        float chanceToFallDown = 0.6f;
        int fallingDown = 0;
        float fallDistXmax = 0.6f;

        public PlatformAlterer(Dice d = null)
        {
            dice = d != null ? d : new Dice();
            Load();
        }

        private void Load()
        {
      

            // The defaults give (0,1), (0.12,1), (0.18,0.9), (0.24,0): at 0.21 from the end the
            // turn chance is 0.9 × 0.03 / 0.06 = 0.45.
            Point[] platFun =
            {
                new Point(0, 1),
                new Point(distance[0], chance[0]),
                new Point(distance[0] + distance[1], chance[1]),
                new Point(distance[0] + distance[1] + distance[2], 0)             
            };
            shouldTurn = new PiecewiseLinearFunction(platFun);
        }

        public bool Alter(BrariTro.Controller.AI.IOperationPlayer player, Vector2 charPos, BrariTro.Episode1.Components.PlayableCharacter character, BrariTro.Episode1.GameBrariTro game)
        {
            // While a fall is under way the alterer stands aside, so the character keeps its
            // heading instead of being turned back at the edge.
            if (fallingDown > 0)
            {
                fallingDown--;
                return true;
            }


            if (character.Platform == null)
                return true;

            float distance;
            Vector2 edge;
            string edgeName;
            Action turnAction;
            Func<IEnumerable<PlatformEdge>, PlatformEdge, bool> CanFallDown;

            // Reads last: a player moving left looks at the left end, and any other state,
            // including standing still, looks at the right end.
            if (player.Left)
            {//turn right?
                turnAction = player.GoRight;
                CanFallDown = CanFallDownLeft;
                edge = character.Platform.edge.Left;
                edgeName = "left";
            }
            else
            {//turn left?                
                CanFallDown = CanFallDownRight;
                turnAction = player.GoLeft;
                edge = character.Platform.edge.Right;
                edgeName = "right";
            }
         
            distance = Math.Abs(edge.X - charPos.X);

            if (dice.Defuzzify(shouldTurn, distance))
            {
                if (dice.Throw(chanceToFallDown) && CanFallDown(game.ActualLevel.Edges, character.Platform.edge))
                {
                    fallingDown = 3;
                }
                else
                {
                    turnAction();
                }
            }

            return true;
        }

        private bool CanFallDownLeft(IEnumerable<PlatformEdge> edges, PlatformEdge current)
        {
            foreach (var e in edges)
            {
                // The current edge never qualifies, since its left Y equals itself; another edge
                // qualifies if its left Y is smaller and its left end lies right of the current
                // left end.
                if (current.Left.Y > e.Left.Y && current.Left.X < e.Left.X)//no other plat under left end
                {

                    // Example: current left end at X 1.0 and an edge from 1.2 to 1.5 give 1.0 >
                    // 1.5 − 0.6 = 0.9, so the fall is allowed.
                    if (current.Left.X > e.Right.X - fallDistXmax)
                        return true;
                }
            }
            return false;
        }

        private bool CanFallDownRight(IEnumerable<PlatformEdge> edges, PlatformEdge current)
        {
            foreach (var e in edges)
            {
                // Mirror of CanFallDownLeft: the edge's right end must lie left of the current
                // right end, and the current right X must be less than the edge's left X plus
                // fallDistXmax.
                if (current.Left.Y > e.Left.Y && current.Right.X > e.Right.X)//no other plat under right end
                {

                    if (current.Right.X < e.Left.X + fallDistXmax)
                        return true;
                }
            }
            return false;
        }

        public void Test()
        {
            // Prints one random throw per distance, from 0.8 down in steps of 0.02, not the curve
            // value itself.
            float distance = 0.8f;
            while (distance > 0)
            {
                Console.WriteLine("shouldTurn({0}) {1}", distance, dice.Defuzzify(shouldTurn, distance));
                distance -= 0.02f;
            }
        }

        public IBehaviourAlterer FromGene(BitGene gen)
        {
            this.chanceToFallDown = gen.ChanceToFallDown;           
            this.chance[0] = gen.PlatformChance0;
            this.chance[1] = gen.PlatformChance1;
            this.distance[0] = gen.PlatformDistance0;
            this.distance[1] = gen.PlatformDistance1;
            this.distance[2] = gen.PlatformDistance2;
            Load();
            return this;
        }
    }
}
