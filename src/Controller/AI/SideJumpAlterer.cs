/*
 * Makes the AI player jump across to a neighbouring platform edge. While the character stands on a
 * platform, Filter picks the nearest edge lying wholly to its left or right within
 * jumpDistances[2]. The Dice is then thrown against shouldJump at that distance. On a hit the
 * player jumps toward the edge through JumpLeft or JumpRight, which also makes IntelligentPlayer
 * wait for the landing, and false stops the rest of the chain for this frame.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using AForge;
using AForge.Fuzzy;
using System.Collections.Generic;
using Point = AForge.Point;


namespace BrariTro.Controller.AI
{
    class SideJumpAlterer : IBehaviourAlterer
    {
        Dice dice;
        PiecewiseLinearFunction shouldJump;

        float[] jumpChances = { 0.9f, 0.9f };                                   
        /// <summary>
        /// The widths between the four curve points; the third also caps how far Filter looks.
        /// </summary>
        float[] jumpDistances = { 0.2f, 0.1f, 1.2f, 0.5f };

        public SideJumpAlterer(Dice d = null)
        {
            dice = d != null ? d : new Dice();
            Load();
        }

        private void Load()
        {
            // The defaults give (0.2,0), (0.3,0.9), (1.5,0.9), (2.0,0); since Filter stops at 1.2,
            // only the rise and plateau are reached, and an edge 0.25 away is jumped to with a
            // chance of 0.45.
            Point[] jump = new[]{
                  new Point(jumpDistances[0], 0),
                  new Point(jumpDistances[0]+jumpDistances[1], jumpChances[0]),
                  new Point(jumpDistances[0]+jumpDistances[1]+jumpDistances[2], jumpChances[1]),
                  new Point(jumpDistances[0]+jumpDistances[1]+jumpDistances[2]+jumpDistances[3], 0)
               };
            shouldJump = new PiecewiseLinearFunction(jump);
        }

        public bool Alter(BrariTro.Controller.AI.IOperationPlayer player, Vector2 charPos, BrariTro.Episode1.Components.PlayableCharacter character, BrariTro.Episode1.GameBrariTro game)
        {          
            if (character.Platform == null)
                return true;
       
                PlatformEdge ed = default(PlatformEdge);
                float dist = 0f;

                if (!Filter(game.ActualLevel.Edges, charPos, character.Platform.edge, ref ed, ref dist))
                    return true;

                if (dice.Defuzzify(shouldJump, dist))
                {
                    // Jumps left when DistanceLeftX is greater than DistanceRightX, and right
                    // otherwise, including a tie.
                    if (ed.DistanceLeftX(charPos) > ed.DistanceRightX(charPos))
                    {                       
                        player.JumpLeft(ed);
                    }
                    else
                    {
                       
                        
                        player.JumpRight( ed);
                    }
                    return false;
                }
           
            return true;           
        }

        /// <summary>
        /// returns closest edge within jump range
        /// </summary>     
        private bool Filter(IEnumerable<PlatformEdge> edges, Vector2 charPos, PlatformEdge current, ref PlatformEdge ed, ref float min)
        {
            min = float.PositiveInfinity;
            foreach (PlatformEdge pe in edges)
            {
                // An edge whose X span contains the character's X, such as the one it stands on,
                // is skipped; the comparisons are strict, so an end exactly at charPos.X also
                // counts as spanning.
                if (pe.Left.X > charPos.X || pe.Right.X < charPos.X) //skip over and under edge
                {
                    var distance = pe.Distance(charPos);
                    if (distance < min && distance <= jumpDistances[2])
                    {
                        min = distance;
                        ed = pe;
                    }                  
                }
            }

            return min != float.PositiveInfinity;
        }

        public void Test()
        {
        }

        /// <summary>
        /// Rebuilds the curve from the fields as they stand.
        /// </summary>
        public IBehaviourAlterer FromGene(BitGene gen)
        {
            Load();
            return this;
        }
    }
}
