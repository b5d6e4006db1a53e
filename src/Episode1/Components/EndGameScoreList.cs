/*
 * Fills the end-of-match results screen from the finished match and draws it. The constructor
 * looks up, by numbered name, one kills label, name label, player image and cup image per possible
 * player from the menu manager's displayables. Initialize then shows only the slots of players who
 * took part, writes their kills, deaths, names and character previews, and lets markWinner reveal
 * the cups. Initialize reads the game manager's statistics, so it must run after the constructor
 * and while that match data is still present; Draw only renders the menu.
 */
using System;
using System.Collections.Generic;

namespace BrariTro.Episode1.Components
{
    public class EndGameScoreList
    {
        TextureMenu.Menu endGame;
        GameBrariTro game;
        /// <summary>
        /// Number of players who took part; it decides which of the MaxPlayers slots are shown and
        /// filled.
        /// </summary>
        int activePlayers;

        public TextureMenu.Label[] LabelKills { get; private set; }
        public TextureMenu.Label[] LabelNames { get; private set; }

        public TextureMenu.ImageItem[] PlayerImages { get; private set; }
        public TextureMenu.ImageItem[] IconsImages { get; private set; }

        public EndGameScoreList(GameBrariTro game, TextureMenu.Menu endgame)
        {
            endGame = endgame;
            this.game = game;

            LabelKills = new TextureMenu.Label[game.MaxPlayers];
            LabelNames = new TextureMenu.Label[game.MaxPlayers];
            PlayerImages = new TextureMenu.ImageItem[game.MaxPlayers];
            IconsImages = new TextureMenu.ImageItem[game.MaxPlayers];

            // Parsed from the player-count list's selected text; int.Parse throws if that value is
            // not a whole number.
            activePlayers = int.Parse(this.game.ListPlayerCount.SelectedValue);

            for (int i = 0; i < game.MaxPlayers; i++)
            {
                // Slot i uses names ending in i + 1, so slot 0 reads "resultLabelKillsPlayer1";
                // the as cast yields null if the item has another type.
                LabelKills[i] = game.MM.Displayables["resultLabelKillsPlayer" + (i + 1)] as TextureMenu.Label;
                LabelNames[i] = game.MM.Displayables["resultLabelNamePlayer" + (i + 1)] as TextureMenu.Label;
                PlayerImages[i] = game.MM.Displayables["resultsPlayer" + (i + 1)] as TextureMenu.ImageItem;
                IconsImages[i] = game.MM.Displayables["resultsCup" + (i + 1)] as TextureMenu.ImageItem;
            }
        }

        public void Initialize()
        {
            for (int i = 0; i < game.MaxPlayers; i++)
            {
                PlayerImages[i].Visible = i < activePlayers;

                LabelNames[i].Visible = i < activePlayers;
                LabelKills[i].Visible = i < activePlayers;
                // Every cup starts hidden, and markWinner turns on only the winners' cups.
                IconsImages[i].Visible = false;
            }

            for (int i = 0; i < activePlayers; i++)
            {
                // Statistics[i] is read for the same index as slot i, so the result slots follow
                // the order of the statistics list.
                LabelKills[i].Text = string.Format("Kills : {0}\nDeaths :{1}\n", game.GameManager.Statistics[i].Kills,game.GameManager.Statistics[i].Deaths);
                LabelNames[i].Text = game.PlayerNames[i].Text;
                PlayerImages[i].Texture = game.GameManager.Statistics[i].Character.preset.Preview;
            }

            markWinner();
        }

        /// <summary>
        /// Finds every player holding the highest kill count, or lives count when ranking by lives,
        /// and shows their cups. The running maximum starts at 0, so a player at 0 ties with it: if
        /// nobody scored, every active player gets a cup. Example with kills 3, 5, 5, 2: index 1
        /// raises the maximum to 5 and replaces the list, index 2 ties and is added, giving
        /// positions 1 and 2.
        /// </summary>
        void markWinner()
        {
            int MaxValue = 0;
            List<int> Positions = new List<int>();
            if (game.GameManager.PositionFactor == PositionFactors.Kills)
            {
                for (int i = 0; i < activePlayers; i++)
                {
                    if (game.GameManager.Statistics[i].Kills == MaxValue)
                    {
                        Positions.Add(i);
                    }
                    else if (game.GameManager.Statistics[i].Kills > MaxValue)
                    {
                        MaxValue = game.GameManager.Statistics[i].Kills;
                        Positions.Clear();
                        Positions.Add(i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < activePlayers; i++)
                {
                    if (game.GameManager.Statistics[i].Lives == MaxValue)
                    {
                        Positions.Add(i);
                    }
                    else if (game.GameManager.Statistics[i].Lives > MaxValue)
                    {
                        MaxValue = game.GameManager.Statistics[i].Lives;
                        Positions.Clear();
                        Positions.Add(i);
                    }
                }
            }
            // In a frags match a tie is broken by fewest deaths, and players still tied on deaths
            // all keep their cups; tied players with 4 and 2 deaths leave only the one with 2.
            if (game.GameManager.getGameType() == GameType.Frags && Positions.Count > 1)
            {
                int fewestDeaths = Int32.MaxValue;
                List<int> fewestDeathsPositions = new List<int>();
                foreach (int i in Positions)
                {
                    if (game.GameManager.Statistics[i].Deaths == fewestDeaths)
                    {
                        fewestDeathsPositions.Add(i);
                    }
                    if (game.GameManager.Statistics[i].Deaths < fewestDeaths)
                    {
                        fewestDeaths = game.GameManager.Statistics[i].Deaths;
                        fewestDeathsPositions.Clear();
                        fewestDeathsPositions.Add(i);
                    }
                }
                Positions = fewestDeathsPositions;
            }
            foreach(int i in Positions)
            {
                IconsImages[i].Visible = true;
            }
        }

        /// <summary>
        /// Wraps the menu draw in its own SpriteBatch Begin/End pair with a white tint.
        /// </summary>
        public void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            game.SpriteBatch.Begin();
            endGame.Draw(game.SpriteBatch, Microsoft.Xna.Framework.Color.White);
            game.SpriteBatch.End();
        }
    }
}
