/*
 * Nudges the AI player when it has not moved for a while. Alter counts consecutive calls in which
 * the position equals PreviousPosition exactly. When the count passes stagnationThreshold it picks
 * a direction, presses it and starts counting again. The direction comes from a ParticleSwarm
 * search over the level edges and the other characters, or from a Dice throw when the swarm finds
 * no target.
 */
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Components.Swarms;
using BrariTro.Episode1.Levels;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace BrariTro.Controller.AI
{
    class StagnationAlterer : IBehaviourAlterer
    {
        private int stagnation;
        private Dice dice;
        private BitGene gen;

        private int stagnationThreshold = 10;
        private float chanceToGoLeft = 0.5f;
        

        internal StagnationAlterer(Dice d = null)
        {
            dice = d != null ? d : new Dice();
        }
        public bool Alter(BrariTro.Controller.AI.IOperationPlayer player, Vector2 charPos, BrariTro.Episode1.Components.PlayableCharacter character, BrariTro.Episode1.GameBrariTro game)
        {
            if (charPos == character.PreviousPosition)
            {
                stagnation++;

                // With the default threshold of 10 the push comes on the 11th unchanged call.
                if (stagnation > stagnationThreshold)
                {
                    //immobilises user - call a swarm to its aid!
                    var swarm = new ParticleSwarm(game, charPos, game.ActualLevel.Edges, game.characters.Values.Where(ch => ch.Name != character.Name).ToList());
                    Vector2 position;
                    // Without a gene from FromGene the swarm keeps its own settings.
                    if (gen != null)
                        swarm.ImportGen(gen);

                    bool ldir = dice.Throw(chanceToGoLeft);
                    if (swarm.FindTarget(charPos, out position))
                    {
                        // A target at or left of the character sends it left.
                        ldir = charPos.X >= position.X;
                    }
                    if (ldir)
                        player.GoLeft();
                    else
                        player.GoRight();

                    stagnation = 0;

                }
            }
            else
                stagnation = 0;
            // Always true, so the push never hides the later alterers.
            return true;
        }

        public void Test()
        {
            throw new NotImplementedException();
        }

        public IBehaviourAlterer FromGene(BitGene g)
        {
            gen = g;
            return this;
        }
    }
}
