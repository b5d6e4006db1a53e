using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace BrariTro.Tests
{
    /// <summary>A game with a GraphicsDevice whose content manager loads the placeholder content.</summary>
    internal class TestGame : Game
    {
        /// <summary>
        /// Private static field found by reflection. If MonoGame renames it, this is null and
        /// ResetAudio throws.
        /// </summary>
        private static readonly FieldInfo SoundSystemState = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);

        public TestGame()
        {
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        public static void Run(Action<ContentManager> test)
        {
            using (var game = new TestGame())
            {
                // One frame runs initialization, so the GraphicsDevice exists before the test
                // loads content.
                game.RunOneFrame();
                test(game.Content);
            }
        }

        /// <summary>
        /// MonoGame 3.8.1 shuts OpenAL down when a game is disposed but leaves it marked initialized, so the next game
        /// of the same process could not load a sound; this marks it uninitialized again.
        /// </summary>
        public static void ResetAudio()
        {
            SoundSystemState.SetValue(null, Enum.ToObject(SoundSystemState.FieldType, 0));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Runs after base.Dispose so the reset follows the audio shutdown done there.
            ResetAudio();
        }
    }
}
