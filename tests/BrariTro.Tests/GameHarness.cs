using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using BrariTro.Episode1;
using BrariTro.TextureMenu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BrariTro.Tests
{
    /// <summary>
    /// The real game, stepped frame by frame on the test's thread the way MonoGame's own loop steps it
    /// (a tick, then the work other threads queued for the graphics thread).
    /// </summary>
    internal sealed class GameHarness : IDisposable
    {
        /// <summary>
        /// GetType returns null if MonoGame lacks this internal type, and the first Frame then
        /// throws.
        /// </summary>
        private static readonly MethodInfo RunQueuedWork =
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

        public GameHarness()
        {
            // As in Program.Main, the game opens its data files relative to the working directory.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Game = new GameBrariTro();
            // The limit is 60 seconds of wall-clock time, not game time.
            Assert(RunUntil(() => Game.ContentLoaded && Game.MM.ActualMenu == "MainMenu" && Game.IsMouseVisible, 60), "the game did not reach the main menu");
        }

        public GameBrariTro Game { get; private set; }

        public void Frame()
        {
            Game.RunOneFrame();
            // The order is a tick first, then the queued work, as in MonoGame's own loop.
            RunQueuedWork.Invoke(null, null);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        public bool RunUntil(Func<bool> condition, double seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before each frame, so a condition already true runs no
            // frame. The time limit is checked only between frames.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Frame();
            }
            return true;
        }

        /// <summary>
        /// Starts a local match the way the New game and Choose player menus do, and waits until the level runs.
        /// </summary>
        public void StartMatch(string map, string gameType, params bool[] ai)
        {
            Game.MM.NextMenu("NewGame");
            Frame();
            // First throws if no map has that model name.
            Game.ListMaps.SelectedValue = Game.ListMaps.Options.First(m => m.ModelName == map);
            // The player count is the number of AI flags given.
            Game.ListPlayerCount.SelectedValue = ai.Length.ToString();
            Game.ListGameType.SelectedValue = gameType;
            Game.CreateGame("ChoosePlayer");
            Frame();
            for (int i = 0; i < ai.Length; i++)
                Game.AIStatuses[i].IsChecked = ai[i];
            Game.StartGame();
            // A hidden mouse and a set GameManager are taken to mean the level runs.
            Assert(RunUntil(() => !Game.IsMouseVisible && Game.GameManager != null, 60), "the match did not start");
            Frames(2);
        }

        /// <summary>
        /// Selects the item of the actual menu (by its name or its action's method) and presses the key on it,
        /// as a player does.
        /// </summary>
        public void Press(string item, Keys key = Keys.Enter)
        {
            Press(Game.MM, item, key);
            Frame();
        }

        /// <summary>Press on an item given by its name, text or action's method.</summary>
        public static void Press(MenuManager manager, string item, Keys key)
        {
            Menu menu = manager[manager.ActualMenu];
            menu.Select(menu.MenuItems.FindIndex(i => i.Name == item || (i is MenuItem && (((MenuItem)i).Text == item || ((MenuItem)i).Action.Method == item))));
            manager.HandleKey(key);
        }

        /// <summary>Holds the keys down (the keyboard state MonoGame's window fills), or releases them all.</summary>
        public void Hold(params Keys[] keys)
        {
            // This replaces the content of MonoGame's private key list. The keys stay held until
            // the next Hold, and Hold with no keys releases them all.
            List<Keys> down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            down.Clear();
            down.AddRange(keys);
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }

        /// <summary>
        /// Stops the music as leaving the game does and empties MediaPlayer's queue, which outlives the game in this
        /// process (the next game's first song would not be an active song change), then lets the game go.
        /// </summary>
        public void Dispose()
        {
            MediaPlayer.Stop();
            object queue = typeof(MediaPlayer).GetField("_queue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Clear is a non-public instance method of the queue's type, so it is called through
            // reflection.
            queue.GetType().GetMethod("Clear", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(queue, null);
            Game.Dispose();
            // The music is stopped and the queue emptied before the game is disposed.
            TestGame.ResetAudio();
        }
    }
}
