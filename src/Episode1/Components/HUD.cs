/*
 * Draws the in-match heads-up display: per-player name, score, power-up image and icon, plus the
 * clock. The constructor fetches these items by numbered name from the menu manager and finds the
 * clock label in the HUD menu. Initialize shows only the active players' slots, colors their text
 * from the level config and picks the score icon for the ranking factor. Update rewrites each
 * active player's score from the game manager's statistics every frame, while the game state
 * manager writes Time and the power-up images.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using BrariTro.TextureMenu;
using System.Windows;
using BrariTro.Episode1.Configuration;

namespace BrariTro.Episode1.Components
{
    public class HUD : DrawableGameComponent
    {
        Menu hud;
        GameBrariTro game;
        MenuManager mm = null;
        Label[] labelPlayers,scorePlayers;
        ImageItem[] imagePlayers, powerupImages,icons;
        Label labelTime;

        ModelPreset powerUpTextures;

        public ImageItem[] PowerupImages
        {
            get { return powerupImages; }
            private set { powerupImages = value; }
        }

        public string Time
        {
            get { return labelTime.Text; }
            set { labelTime.Text = value; }
        }

        int activePlayers;

        public Label[] LabelPlayers
        {
            get { return labelPlayers; }
            private set { labelPlayers = value; }
        }

        public Label[] ScorePlayers
        {
            get { return scorePlayers; }
            private set { scorePlayers = value; }
        }

        public ImageItem[] Icons
        {
            get { return icons; }
            private set { icons = value; }
        }


        public HUD(GameBrariTro game, Menu hudMenu, MenuManager mm)
            : base(game)
        {
            this.mm = mm;
            hud = hudMenu;
            this.game = game;

            // The highest draw order makes the HUD draw after every component with a lower order,
            // on top of the scene.
            DrawOrder = Int32.MaxValue;

            labelPlayers = new Label[game.MaxPlayers];
            scorePlayers = new Label[game.MaxPlayers];
            powerupImages = new ImageItem[game.MaxPlayers];
            icons = new ImageItem[game.MaxPlayers];

            // Single throws unless exactly one inactive item is a Label named "labelTime".
            labelTime = hud.InactiveItems.Single(ad => ad is Label && ad.Name == "labelTime") as Label;

            activePlayers = this.game.PlayerCount;

            for (int i = 0; i < game.MaxPlayers; i++)
            {
                labelPlayers[i] = mm.Displayables["labelPlayer" + (i + 1)] as Label;
                scorePlayers[i] = mm.Displayables["scorePlayer" + (i + 1)] as Label;
                powerupImages[i] = mm.Displayables["imagePowerUp" + (i + 1)] as ImageItem;
                icons[i] = mm.Displayables["icon" + (i + 1)] as ImageItem;
            }
        }

        public override void Initialize()
        {
            // Read again so Initialize uses the player count current at that time.
            activePlayers = game.PlayerCount;
            Point screenSize = game.ScreenSize;

            powerUpTextures = game.ModelPresets["PowerUps"];

            // Pads the level's HUD color list with black until it has one color per possible
            // player, so the indexing below stays in range; this changes the level config's own
            // list.
            while(game.ActualLevel.Config.HudTextColors.Count < game.MaxPlayers)
            {
                game.ActualLevel.Config.HudTextColors.Add(Color.Black);
            }

            for (int i = 0; i < game.MaxPlayers; i++)
            {
                powerupImages[i].Visible = i < activePlayers;
                labelPlayers[i].Visible = i < activePlayers;
                labelPlayers[i].Text = game.PlayerNames[i].Text;
                labelPlayers[i].TextColor = game.ActualLevel.Config.HudTextColors[i];
                scorePlayers[i].TextColor = game.ActualLevel.Config.HudTextColors[i];
                scorePlayers[i].Visible = i < activePlayers;

                icons[i].Visible = i < activePlayers;
                // With no game manager the icons keep their current texture; otherwise texture 8
                // or 7 of the PowerUps preset is chosen by ranking factor.
                if (game.GameManager != null)
                {
                    if (game.GameManager.PositionFactor == PositionFactors.Lives)
                    {
                        icons[i].Texture = powerUpTextures.Textures[8].Texture;
                    }
                    if (game.GameManager.PositionFactor == PositionFactors.Kills)
                    {
                        icons[i].Texture = powerUpTextures.Textures[7].Texture;
                    }
                }
            }
            base.Initialize();
        }


        protected override void LoadContent()
        {
            base.LoadContent();
            // Loads the menu's content only when it is not yet loaded, so a menu that already has
            // its content is not loaded twice.
            if (!hud.ContentLoaded)
            {
                hud.LoadContent(Game.Content, mm);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Scores show kills or remaining lives, matching the factor used to rank players;
            // game.GameManager is read directly here, so it must exist once updates run.
            if (game.GameManager.PositionFactor == PositionFactors.Kills)
            {
                drawKills();
            }
            else
            {
                drawLives();
            }
            
            base.Update(gameTime);
        }

        void drawKills()
        {
            for (int i= 0; i < activePlayers; i++)
            {
                scorePlayers[i].Text = game.GameManager.Statistics[i].Kills.ToString();
            }
        }
        void drawLives()
        {
            for (int i = 0; i < activePlayers; i++)
            {
                scorePlayers[i].Text = game.GameManager.Statistics[i].Lives.ToString();
            }
        }


        /// <summary>
        /// Draws the whole HUD menu in its own SpriteBatch Begin/End pair with a white tint.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            game.SpriteBatch.Begin();
            hud.Draw(game.SpriteBatch, Color.White);
            game.SpriteBatch.End();
        }

    }
}
