/*
 * Prepares a GameBrariTro and reads its results: Prepare checks every AI status checkbox, selects
 * the last level-time option and the given game type, then passes the level path to the supplied
 * initializer, and Run returns the game manager's statistics list.
 */
using System;
using System.Collections.Generic;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;

namespace BrariTro.GA
{
    public class IntelligentGame
    {
        private GameBrariTro game;

        public IntelligentGame(GameBrariTro game)
        {
            this.game = game;
        }

        public void Prepare(Action<object> initializeLevel, string levelPath, int gameType)
        {
            foreach (var checkbox in game.AIStatuses)
            {
                checkbox.IsChecked = true;
            }
            // Count - 1 picks the final option, e.g. index 2 when there are three.
            game.ListLevelTime.SelectedIndex = game.ListLevelTime.Options.Count - 1;
            game.ListGameType.SelectedIndex = gameType;
            initializeLevel.Invoke(levelPath);
        }

        public List<PlayerStats> Run(TimeSpan maxTime)
        {
            return game.GameManager.Statistics;
        }


    }
}
