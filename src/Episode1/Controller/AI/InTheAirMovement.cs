/*
 * Steers the AI player while it is airborne, relative to the nearest edge NearestOver reports
 * above it. Alter does nothing when the character stands on a platform. Otherwise it stops the
 * player if IsOverDirect holds for that edge. If not, it moves right when the edge's left end is
 * nearer and left when the right end is nearer or equally near. Moving returns false, so the later
 * alterers are skipped that frame.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using BrariTro.ExternalClasses.Util;
using Microsoft.Xna.Framework;
using System;
using AForge.Fuzzy;
using BrariTro.Episode1.Controller.AI;
using BrariTro.GA;

namespace BrariTro.Episode1.Controller.AI
{
    class InTheAirMovement : BrariTro.Controller.AI.IBehaviourAlterer
    {
        /// <summary>
        /// Kept between calls and overwritten by each NearestOver hit.
        /// </summary>
        PlatformEdge pe = default(PlatformEdge);      

        public bool Alter(BrariTro.Controller.AI.IOperationPlayer player, Vector2 charPos, BrariTro.Episode1.Components.PlayableCharacter character, GameBrariTro game)
        {
            if (character.Platform != null)
                return true;

            if (game.ActualLevel.Edges.NearestOver(charPos, ref pe))
            {
                if (pe.IsOverDirect(charPos))
                {
                    player.Stop();
                    return true;
                }

                float leftd =Vector2.Distance(charPos, pe.Left);
                float rightd = Vector2.Distance(charPos, pe.Right);

                if (leftd < rightd)
                    player.GoRight();
                else
                    player.GoLeft();

                return false;
            }
            return true;
        }


        public void Test()
        {
            throw new NotImplementedException();
        }


        public BrariTro.Controller.AI.IBehaviourAlterer FromGene(BrariTro.GA.BitGene g)
        {
            return this;
        }
    }
}
