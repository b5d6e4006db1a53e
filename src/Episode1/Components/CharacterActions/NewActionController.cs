/*
 * Game component that keeps a reference to the local player; its per-frame Update does no work.
 */
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Controller;

namespace BrariTro.Episode1.Components.CharacterActions
{
    class NewActionController : GameComponent
    {
        private APlayer player;

        public NewActionController(Game game, APlayer localPlayer)
            : base(game)
        {
            this.player = localPlayer;
        }

        public override void Update(GameTime gameTime)
        {
        }
    }
}
