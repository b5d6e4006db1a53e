/*
 * Makes the AI player jump up toward the platform edge above it. On the ground, Alter asks the
 * level for the nearest edge over the character. It jumps when that edge's nearer end is within
 * maxXDist horizontally and its left end is within maxYDist vertically. It then sets inTheAir to
 * 30 and, for that many calls, returns false so the later alterers are skipped.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using BrariTro.ExternalClasses.Util;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using AForge;
using AForge.Fuzzy;
using System;
using System.Linq;

namespace BrariTro.Controller.AI
{
    /// <summary>
    /// controls player to jump up onto the platform above - while in the air he steers towards the nearer end of it
    /// </summary>
    class JumpUpAlterer : IBehaviourAlterer
    {
        PlatformEdge? target = null;
        int inTheAir = 0;
        
        float maxXDist = 0.3f;
        float maxYDist = 1.6f;
        float overY = 0.05f;    

        public JumpUpAlterer()
        {
        }

        public bool Alter(BrariTro.Controller.AI.IOperationPlayer player, Vector2 charPos, PlayableCharacter character, BrariTro.Episode1.GameBrariTro game)
        {
            if (inTheAir > 0 && target.HasValue)
            {
                float deltaY = charPos.YdeltaAbs(target.Value.Left);
                // Steering starts only once the character is within overY of the edge's height or
                // its Y has passed the edge's Y; before that the jump runs without input, and in
                // both cases one call of the count is used up.
                if (deltaY < overY || charPos.Y > target.Value.Left.Y)
                {
                    if (charPos.XdeltaAbs(target.Value.Left) < charPos.XdeltaAbs(target.Value.Right))
                    {
                        player.ResetVertical();
                        player.GoLeft();
                    }
                    else
                    {
                        player.ResetVertical();
                        player.GoRight();
                    }
                }
                inTheAir--;
                return false;
            }
           
            PlatformEdge pe = default(PlatformEdge);
            if (game.ActualLevel.Edges.NearestOver(charPos, ref pe))
            {
                float deltaY = charPos.YdeltaAbs(pe.Left);
                float minXDelta = Math.Min(charPos.XdeltaAbs(pe.Left), charPos.XdeltaAbs(pe.Right));
                // With the defaults, an edge whose nearer end is 0.25 away horizontally and 1.0
                // vertically starts a jump; one 0.35 away horizontally does not.
                if (minXDelta <= maxXDist && maxYDist >= deltaY)
                {
                    inTheAir = 30;
                    target = pe;
                    // Jump releases left and right, so the jump rises straight.
                    player.Jump();
                    
                    return false;
                }
            }
            
            return true;
        }

        public void Test()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the distance limits come from the gene; the 30-call span stays fixed.
        /// </summary>
        public IBehaviourAlterer FromGene(BitGene gen)
        {
            this.maxXDist = gen.MaxXdist;
            this.maxYDist = gen.MaxYdist;
            this.overY = gen.OverY;
            return this;
        }
    }
}
