/*
 * Checks that a muted SoundEffectsPlayer starts no sound, and that once unmuted the same effect
 * gives one playing instance.
 */
using ExternalClasses.Sounds;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace BrariTro.Tests
{
    public class SoundTests
    {
        [Fact]
        public void MutedPlayerStartsNoSound()
        {
            // Loads from the Content folder with an empty service container and no running game.
            var content = new ContentManager(new GameServiceContainer(), "Content");
            var player = new SoundEffectsPlayer(new SoundEffectsCollection(content), new Vector3(0, 0, 8));
            player.Muted = true;
            player.PlaySoundEffect("Punch", Vector2.Zero);
            Assert.Empty(player.Playing);
            player.Muted = false;
            player.PlaySoundEffect("Punch", new Vector2(2, 0));
            // Assert.Single fails unless exactly one instance is playing and returns it for the
            // state check.
            Assert.Equal(SoundState.Playing, Assert.Single(player.Playing).State);
        }
    }
}
