/*
 * Contract for an AI behaviour that can steer a character through an operation player, and that
 * can be built from a bit gene; Alter returns a flag.
 */
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Components;
using BrariTro.Episode1;
using BrariTro.GA;

namespace BrariTro.Controller.AI
{
    public interface IBehaviourAlterer
    {
        bool Alter(IOperationPlayer player, Vector2 charPos, PlayableCharacter character, GameBrariTro game);
        void Test();
        IBehaviourAlterer FromGene(BitGene g);
    }
}
