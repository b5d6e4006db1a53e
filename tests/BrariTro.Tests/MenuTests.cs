/*
 * Drives the menu system loaded from Menu\MenuManager.xml through key presses, typed characters
 * and navigation calls, and checks the resulting selection, active menu, control values and calls
 * into the game. WithMenus builds a fresh game and manager for each fact and disposes both
 * afterwards, so no state carries over between facts. Press and SelectedName work on the manager's
 * actual menu. MenuTestGame is the game object whose methods the menu actions call, and it records
 * each call in order.
 */
using System;
using System.Collections.Generic;
using BrariTro.TextureMenu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrariTro.Tests
{
    public class MenuTests
    {
        /// <summary>The "Game" target of the menu actions; records the calls.</summary>
        private class MenuTestGame : TestGame
        {
            /// <summary>
            /// Filled in call order; the action fact compares the whole list, so both the content
            /// and the order of the invoked game methods are checked.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public void Ping()
            {
                Calls.Add("Ping");
            }

            public void CreateGame(string nextScreen)
            {
                // Records the argument too, so a fact can confirm which screen name the menu
                // action passed.
                Calls.Add("CreateGame " + nextScreen);
            }
        }

        private static void WithMenus(Action<MenuManager, MenuTestGame> test)
        {
            using (var game = new MenuTestGame())
            {
                // One frame is run before loading so the game is initialized and its
                // GraphicsDevice and Content are ready for the loader; the inner using disposes
                // the manager before the game.
                game.RunOneFrame();
                using (var manager = MenuManager.Load(@"Menu\MenuManager.xml", game, game.GraphicsDevice, new SpriteBatch(game.GraphicsDevice), game.Content))
                {
                    test(manager, game);
                }
            }
        }

        /// <summary>Selects the item of the actual menu with that name or text and presses Enter.</summary>
        private static void Press(MenuManager manager, string item)
        {
            Menu menu = manager[manager.ActualMenu];
            // Items that are not MenuItem can match only by Name; Text is compared only for
            // MenuItem instances.
            menu.SelectedItem = menu.MenuItems.FindIndex(mi => mi.Name == item || (mi as MenuItem)?.Text == item);
            manager.HandleKey(Keys.Enter);
        }

        private static string SelectedName(Menu menu)
        {
            // Returns the name of the selected entry, which the navigation facts compare instead
            // of raw indices.
            return menu.MenuItems[menu.SelectedItem].Name;
        }

        /// <summary>
        /// Starting at index 2, Down must pass over the hidden listKillsCount and the disabled
        /// listLivesCount and land on listLevelTime. From index 0, Up wraps to the last item,
        /// newGameMenuBack, and Down from there wraps back to listMaps.
        /// </summary>
        [Fact]
        public void UpAndDownSkipHiddenAndDisabledItemsAndWrap()
        {
            WithMenus((manager, game) =>
            {
                manager.NextMenu("NewGame");
                Menu menu = manager["NewGame"];
                manager.Displayables["listKillsCount"].Visible = false;
                ((AMenuItem)manager.Displayables["listLivesCount"]).IsEnabled = false;
                menu.SelectedItem = 2;

                manager.HandleKey(Keys.Down);
                Assert.Equal("listLevelTime", SelectedName(menu));

                menu.SelectedItem = 0;
                manager.HandleKey(Keys.Up);
                Assert.Equal("newGameMenuBack", SelectedName(menu));
                manager.HandleKey(Keys.Down);
                Assert.Equal("listMaps", SelectedName(menu));
            });
        }

        /// <summary>
        /// SetMenu with false keeps the history, so Back returns to Multiplayer. A plain SetMenu
        /// clears the history, so the later Back has nowhere to go. The fact expects
        /// NavigationFailed to be raised with a null name and EndGame to stay active; failedMenu
        /// starts as "none" to tell that case apart from no event at all.
        /// </summary>
        [Fact]
        public void BackFollowsTheHistoryWhichSetMenuClears()
        {
            WithMenus((manager, game) =>
            {
                string failedMenu = "none";
                manager.NavigationFailed += (name, exception) => failedMenu = name;
                manager.NextMenu("Multiplayer");
                manager.SetMenu("NewGame", false);

                manager.Back();
                Assert.Equal("Multiplayer", manager.ActualMenu);

                manager.SetMenu("EndGame");
                manager.Back();
                Assert.Null(failedMenu);
                Assert.Equal("EndGame", manager.ActualMenu);
            });
        }

        /// <summary>
        /// Navigating to an unknown name raises NavigationFailed with that name and leaves MainMenu
        /// active.
        /// </summary>
        [Fact]
        public void UnknownMenuRaisesNavigationFailed()
        {
            WithMenus((manager, game) =>
            {
                string failedMenu = null;
                manager.NavigationFailed += (name, exception) => failedMenu = name;

                manager.NextMenu("NoSuchMenu");

                Assert.Equal("NoSuchMenu", failedMenu);
                Assert.Equal("MainMenu", manager.ActualMenu);
            });
        }

        /// <summary>
        /// Pressing items runs their actions. Options and Back switch menus through the manager,
        /// while menuItemCreateGame and Ping call MenuTestGame, and the first of these passes
        /// "ChoosePlayer".
        /// </summary>
        [Fact]
        public void ActionsCallGameAndManagerMethodsByName()
        {
            WithMenus((manager, game) =>
            {
                Press(manager, "Options");
                Assert.Equal("Options", manager.ActualMenu);
                Press(manager, "Back");
                Assert.Equal("MainMenu", manager.ActualMenu);

                manager.NextMenu("NewGame");
                Press(manager, "menuItemCreateGame");
                manager.NextMenu("Multiplayer");
                Press(manager, "Ping");
                Assert.Equal(new[] { "CreateGame ChoosePlayer", "Ping" }, game.Calls);
            });
        }

        /// <summary>
        /// With item 1 of NewGame selected, the player-count list receives Left and Right. From the
        /// first value, Left wraps to "4" and Right wraps back to "1".
        /// </summary>
        [Fact]
        public void InlineListWrapsAroundBothWays()
        {
            WithMenus((manager, game) =>
            {
                var players = (InlineStringList)manager.Displayables["listPlayerCount"];
                manager.NextMenu("NewGame");
                manager["NewGame"].SelectedItem = 1;
                players.SelectedIndex = 0;

                manager.HandleKey(Keys.Left);
                Assert.Equal("4", players.SelectedValue);
                manager.HandleKey(Keys.Right);
                Assert.Equal("1", players.SelectedValue);
            });
        }

        /// <summary>
        /// SettingsApplied marks "3" as the applied value; "4" is never applied, so leaving the
        /// menu with Back puts "3" back.
        /// </summary>
        [Fact]
        public void BackRestoresTheAppliedValueOfInlineLists()
        {
            WithMenus((manager, game) =>
            {
                var players = (InlineStringList)manager.Displayables["listPlayerCount"];
                manager.NextMenu("NewGame");
                players.SelectedValue = "3";
                players.SettingsApplied();
                players.SelectedValue = "4";

                manager.Back();

                Assert.Equal("3", players.SelectedValue);
            });
        }

        /// <summary>
        /// Trace: "Al" becomes "Ale" and then "Alex", and the typed '\b' deletes the last
        /// character, giving "Ale". Keys.Back through HandleKey is expected to leave the text
        /// unchanged.
        /// </summary>
        [Fact]
        public void TypingEditsTheSelectedTextbox()
        {
            WithMenus((manager, game) =>
            {
                var name = (Textbox)manager.Displayables["textBoxPlayer1"];
                manager.NextMenu("ChoosePlayer");
                manager["ChoosePlayer"].SelectedItem = 0;
                name.Text = "Al";

                manager.HandleText('e');
                manager.HandleText('x');
                manager.HandleText('\b');
                manager.HandleKey(Keys.Back);

                Assert.Equal("Ale", name.Text);
            });
        }

        /// <summary>
        /// While the message box is shown, Down and Enter go to the box, so MainMenu keeps item 0.
        /// Enter closes the box, after which Down reaches MainMenu and selects item 1.
        /// </summary>
        [Fact]
        public void ModalMessageBoxTakesTheInputUntilItsOkIsPressed()
        {
            WithMenus((manager, game) =>
            {
                Menu main = manager["MainMenu"];
                manager.ShowModalMessageBox("Please wait", false);

                manager.HandleKey(Keys.Down);
                manager.HandleKey(Keys.Enter);
                Assert.Equal(0, main.SelectedItem);

                manager.HandleKey(Keys.Down);
                Assert.Equal(1, main.SelectedItem);
            });
        }
    }
}
