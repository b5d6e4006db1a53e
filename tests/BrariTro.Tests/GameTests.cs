/*
 * Drives the whole game from its main menu through GameHarness: options are changed, applied and
 * saved, then read back by a second game instance; the new game and choose player menus are walked
 * key by key; and a match is paused, resumed and left for the score screen. Private state of
 * MonoGame's Game and of the menu manager is read through reflection where no public member
 * exposes it.
 */
using System;
using System.Reflection;
using BrariTro.Episode1;
using BrariTro.Episode1.Configuration;
using BrariTro.TextureMenu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace BrariTro.Tests
{
    public class GameTests
    {
        [Fact]
        public void TheGameStartsAndShowsTheMainMenu()
        {
            using (GameHarness harness = new GameHarness())
            {
                Assert.Equal("MainMenu", harness.Game.MM.ActualMenu);
            }
        }

        /// <summary>
        /// Two Escapes on the main menu must set Game's private exit flag; the test then calls the
        /// private exit routine itself, because the harness steps frames one by one instead of
        /// running Game.Run.
        /// </summary>
        private static void Exit(GameHarness harness)
        {
            harness.Game.MM.HandleKey(Keys.Escape);
            harness.Game.MM.HandleKey(Keys.Escape);
            Assert.True((bool)typeof(Game).GetField("_shouldExit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(harness.Game));
            // what Game.Run does once it takes the exit: OnExiting saves the settings
            typeof(Game).GetMethod("DoExiting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(harness.Game, null);
        }

        [Fact]
        public void OptionsApplyAndComeBackAfterEscapeOnTheMainMenuQuits()
        {
            // The settings on disk before the test are kept so the second game can write them
            // back, leaving later tests with the same starting settings.
            bool vsync = BrariTroSettings.Current.Vsync, sounds = BrariTroSettings.Current.PlaySoundEffects;
            using (GameHarness harness = new GameHarness())
            {
                GameBrariTro game = harness.Game;
                // Fixing the list at 800x480 makes the one Right press land on 1024x768, whatever
                // resolution was saved before.
                game.ListChangeResolution.SelectedValue = "800x480";
                harness.Press("Options");
                harness.Press("listChangeResolution", Keys.Right);
                harness.Press("checkBoxSoundEffects");
                harness.Press("checkBoxVsync");
                harness.Press("ApplySettings");
                Assert.Equal(new Point(1024, 768), game.ScreenSize);
                // Toggling the sound effects box inverts the earlier setting, so the player is
                // muted exactly when sounds were on before.
                Assert.Equal(sounds, game.SoundPlayer.Muted);
                Exit(harness);
            }

            // Exit saved the settings, so loading them from disk shows what the applied options
            // wrote.
            BrariTroSettings saved = BrariTroSettings.Load();
            Assert.Equal(1024, saved.PrefferedWidth);
            Assert.Equal(!vsync, saved.Vsync);
            Assert.Equal(!sounds, saved.PlaySoundEffects);
            // A new game reads the saved settings back into the menu controls; it then sets the
            // starting values again and exits, which saves them.
            using (GameHarness harness = new GameHarness())
            {
                Checkbox soundEffects = (Checkbox)harness.Game.MM.Displayables["checkBoxSoundEffects"];
                Assert.Equal("1024x768", harness.Game.ListChangeResolution.SelectedValue);
                Assert.Equal(!sounds, soundEffects.IsChecked);
                harness.Game.ListChangeResolution.SelectedValue = "800x480";
                soundEffects.IsChecked = sounds;
                harness.Game.ChboxVsync.IsChecked = vsync;
                Exit(harness);
            }
        }

        [Fact]
        public void NewGameFollowsTheGameTypeAndChoosePlayerRefusesTwinPlayers()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameBrariTro game = harness.Game;
                harness.Press("Single player");
                Assert.Equal("NewGame", game.MM.ActualMenu);

                // One Right on each list picks the second map file, three players and a game type
                // that shows the lives list and hides the kills and time lists; a second Right on
                // the game type shows the time list instead.
                harness.Press("listMaps", Keys.Right);
                harness.Press("listPlayerCount", Keys.Right);
                harness.Press("listGameType", Keys.Right);
                Assert.Equal("Maps/level2.xml", game.ListMaps.SelectedValue.Param);
                Assert.Equal(3, game.PlayerCount);
                Assert.True(game.ListLivesCount.Visible && !game.ListKillsCount.Visible && !game.ListLevelTime.Visible);
                harness.Press("listGameType", Keys.Right);
                Assert.True(game.ListLevelTime.Visible && !game.ListLivesCount.Visible);

                harness.Press("menuItemCreateGame");
                Assert.Equal("ChoosePlayer", game.MM.ActualMenu);
                // After the second player's character moves one step left, starting fails: the
                // menu manager's private popup is the first warning popup, no game manager exists
                // and the mouse stays visible.
                harness.Press("listCharacter2", Keys.Left);
                harness.Press("startNewGame");
                harness.Frames(5);

                Assert.Same(game.MM["WarningPopup1"], typeof(MenuManager).GetField("popup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.MM));
                Assert.Null(game.GameManager);
                Assert.True(game.IsMouseVisible);
            }
        }

        [Fact]
        public void AMatchPausesWithItsMusicResumesAndIsLeftForTheScoreScreen()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameBrariTro game = harness.Game;
                // The second player is AI; ten frames pass so the HUD is among the game's
                // components.
                harness.StartMatch("Arena", "Frag limit", false, true);
                harness.Frames(10);
                Assert.Contains(game.Hud, game.Components);
                Assert.Equal("Player 1", game.Hud.LabelPlayers[0].Text);

                // Escape is held over two frames and then released, since the game reads the
                // keyboard state MonoGame fills; the pause menu shows the mouse and the playing
                // song's label.
                harness.Hold(Keys.Escape);
                harness.Frames(2);
                harness.Hold();
                Assert.Equal("GamePaused", game.MM.ActualMenu);
                Assert.True(game.IsMouseVisible);
                Assert.Contains("level1", game.LabelNowPlaying.Text);
                // Pause and resume go through MediaPlayer, and the pause item swaps with the
                // resume item while the music is paused.
                harness.Press("miPause");
                Assert.Equal(MediaState.Paused, MediaPlayer.State);
                Assert.True(game.MenuItemResume.Visible && !game.MenuItemPause.Visible);
                harness.Press("miResume");
                Assert.Equal(MediaState.Playing, MediaPlayer.State);

                // Returning to the level hides the mouse; a second Escape and Leave game then end
                // the match on the score screen, where the share button stays hidden.
                harness.Press("SwitchToLevel");
                Assert.False(game.IsMouseVisible);
                harness.Hold(Keys.Escape);
                harness.Frames(2);
                harness.Hold();
                harness.Press("LeaveGame");

                Assert.Equal("EndGame", game.MM.ActualMenu);
                Assert.Equal("Player 1", game.EndGameMenu.LabelNames[0].Text);
                Assert.False(game.MM.Displayables["buttonShare"].Visible);
            }
        }
    }
}
