/*
 * Plays matches on the Arena map and the level2 map file through the harness, holding keys or
 * calling the game's managers and AI rules directly. Fighters are moved through their physics and
 * given frames to settle before inputs or rules are applied, and results are read from movement
 * status, positions, statistics, the HUD and the score screen. The manager tests install new game
 * state managers on the running game and drive their end rules with set statistics. The AI tests
 * clear the controller state, run one rule and read which virtual pad buttons it pressed.
 */
using System;
using System.Linq;
using BrariTro.Controller.AI;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using BrariTro.GA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrariTro.Tests
{
    public class MatchTests
    {
        /// <summary>
        /// Puts the fighter at the given X and a Y of -0.5, then lets 15 frames pass so it lands
        /// and settles before a test reads or drives it.
        /// </summary>
        private static void Place(GameHarness harness, PlayableCharacter fighter, float x)
        {
            fighter.CharPhysx.SetPosition(new Vector2(x, -0.5f), 0);
            harness.Frames(15);
        }

        [Fact]
        public void KeyboardFightersPlayWithTheirOwnKeysAndAFallIntoTheFluidKillsAndRespawns()
        {
            using (GameHarness harness = new GameHarness())
            {
                // Both fighters are keyboard players here, and each check waits a few frames for
                // the held keys to take effect.
                harness.StartMatch("Arena", "Frag limit", false, false);
                harness.Frames(30);
                GameBrariTro game = harness.Game;
                PlayableCharacter first = game.characters["Player 1"], second = game.characters["Player 2"];
                Place(harness, first, -0.6f);
                Place(harness, second, -0.2f);

                harness.Hold(Keys.D);
                harness.Frames(3);
                Assert.Equal(-1f, first.Direction);
                harness.Hold(Keys.K);
                harness.Frames(3);
                Assert.Equal(MovementStatus.Duck, second.Actions.Status.Movement);
                harness.Hold(Keys.P);
                harness.Frames(3);
                Assert.True(second.Actions.Status.Blocking);
                harness.Hold(Keys.I);
                harness.Frames(2);
                Assert.Equal(MovementStatus.Jump, second.Actions.Status.Movement);
                // Releasing every key for 30 frames lets the jump end before J turns the second
                // fighter to a Direction of 1; both are then placed again before the blocking
                // check.
                harness.Hold();
                harness.Frames(30);
                harness.Hold(Keys.J);
                harness.Frames(2);
                Assert.Equal(1f, second.Direction);
                Place(harness, first, -0.6f);
                Place(harness, second, -0.2f);

                // The second fighter blocks for 10 frames before the first presses F; while
                // blocking it is not stunned but still pushed more than 0.02 to the right, and the
                // failure message shows the distance moved.
                harness.Hold(Keys.P);
                harness.Frames(10);
                float x = second.Position.X;
                harness.Hold(Keys.P, Keys.F);
                harness.Frames(6);
                Assert.False(second.Actions.Status.Stunned);
                Assert.True(second.Position.X > x + 0.02f, (second.Position.X - x).ToString());
                harness.Hold();
                harness.Frames(30);
                Place(harness, first, -0.6f);
                Place(harness, second, -0.2f);

                // Without the block the same F stuns the second fighter, records the first as its
                // last contact and sends its torso right faster than 0.3.
                harness.Hold(Keys.F);
                harness.Frames(6);
                harness.Hold();
                Assert.True(second.Actions.Status.Stunned);
                Assert.Same(first, second.LastContactWith);
                Assert.True(second.CharPhysx.Torso.LinearVelocity.X > 0.3f);

                // Moved to (3.5, -2), the stunned fighter dies within 20 frames; the kill goes to
                // its last contact, so the first fighter's kills and the HUD's first score read 1.
                second.CharPhysx.SetPosition(new Vector2(3.5f, -2f), 0);
                harness.Frames(20);
                Assert.True(second.Statistics.Dead);
                Assert.Equal(1, first.Statistics.Kills);
                Assert.Equal(1, second.Statistics.Deaths);
                Assert.Equal("1", game.Hud.ScorePlayers[0].Text);
                // After 70 more frames it is alive again above the fluid's top.
                harness.Frames(70);
                Assert.False(second.Statistics.Dead);
                Assert.True(second.Position.Y > game.ActualLevel.FluidTop);
            }
        }

        [Fact]
        public void AnAiMatchForTheGeneticAlgorithmOnTheSlopedTowersEndsByItsRuleAndCrownsTheSurvivor()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameBrariTro game = harness.Game;
                game.ListPlayerCount.SelectedValue = "3";
                // The genetic algorithm's game prepares a three-player lives match on level2
                // through the game's local setup, and switching to the level starts it without the
                // menus.
                new IntelligentGame(game).Prepare(game.InitializeGame_Local, "Maps/level2.xml", (int)GameType.Lives);
                game.SwitchToLevel();

                // fighters left standing on a slanted platform must come to rest for the stagnation rule to move them
                for (int update = 0; update < 3000 && game.MM.ActualMenu != "EndGame"; update++)
                    harness.Frame();

                // The match ends on the score screen with exactly one fighter left with lives, and
                // only that fighter's icon is visible.
                Assert.Equal("EndGame", game.MM.ActualMenu);
                Assert.True(game.GameManager.GameOver);
                Assert.Equal(1, game.GameManager.Statistics.Count(s => s.Lives > 0));
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(game.GameManager.Statistics[i].Lives > 0, game.EndGameMenu.IconsImages[i].Visible);
                }
            }
        }

        [Fact]
        public void KillsDeathsLivesAndPositionsAreCounted()
        {
            using (GameHarness harness = new GameHarness())
            {
                // Three human players; the manager's kill calls are made directly, with the
                // killer's character or null.
                harness.StartMatch("Arena", "Frag limit", false, false, false);
                GameStateManager manager = harness.Game.GameManager;
                PlayerStats first = manager.Statistics[0], second = manager.Statistics[1], third = manager.Statistics[2];
                int lives = second.Lives;

                // Two kills in a row raise the first player's streak to 2; dying with a null
                // killer then counts as a suicide, resets the streak to 0 and keeps 2 as the best
                // streak.
                manager.Kill(second, first.Character);
                manager.Kill(third, first.Character);
                Assert.Equal(2, first.KillStreak);
                manager.Kill(first, null);
                // Compare ranks the players: the first, with two kills, takes position 1, and the
                // other two, level with each other, both take position 2.
                manager.Compare();

                Assert.Equal(2, first.Kills);
                Assert.Equal(0, first.KillStreak);
                Assert.Equal(2, first.BestKillStreak);
                Assert.Equal(1, first.Suicides);
                Assert.Equal(1, second.Deaths);
                Assert.Equal(lives - 1, second.Lives);
                Assert.True(second.Dead);
                Assert.Equal(1, first.Position);
                Assert.Equal(2, second.Position);
                Assert.Equal(2, third.Position);
            }
        }
    
        [Fact]
        public void EachGameTypeEndsByItsRuleAndTheScoreScreenBreaksTies()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, false, false);
                GameBrariTro game = harness.Game;
                // Each new manager below is installed as the game's manager before its end rule is
                // tested; the statistics are those of the match's first manager.
                var stats = game.GameManager.Statistics;

                // The frag rule does not end at one kill but ends once a player has two; the two
                // players tied on kills are split by deaths, so only the second, with none, gets
                // its icon on the score screen.
                GameStateManager frags = game.GameManager = new GameStateManager(game, GameType.Frags, PositionFactors.Kills, TimeSpan.Zero, 2, 3);
                stats[0].Kills = 1;
                frags.TestEnd();
                Assert.False(frags.GameOver);
                stats[0].Kills = 2;
                stats[0].Deaths = 1;
                stats[1].Kills = 2;
                frags.TestEnd();
                Assert.True(frags.GameOver);
                Assert.Equal("EndGame", game.MM.ActualMenu);
                Assert.Equal(new[] { false, true, false }, new[] { game.EndGameMenu.IconsImages[0].Visible, game.EndGameMenu.IconsImages[1].Visible, game.EndGameMenu.IconsImages[2].Visible });

                // Under the lives rule one player taken out leaves the match running; a second
                // leaves only the first and ends it, showing that player's icon.
                GameStateManager lives = game.GameManager = new GameStateManager(game, GameType.Lives, PositionFactors.Lives, TimeSpan.Zero, 0, 1);
                lives.Kill(stats[1], null);
                lives.TestEnd();
                Assert.False(lives.GameOver);
                lives.Kill(stats[2], null);
                lives.TestEnd();
                Assert.True(lives.GameOver);
                Assert.True(game.EndGameMenu.IconsImages[0].Visible && !game.EndGameMenu.IconsImages[1].Visible);

                // the last two lose their last lives in the same frame
                stats.ForEach(s => s.Eliminated = false);
                // The match must end even though both of the last two go out before the same
                // TestEnd call and no one is left.
                GameStateManager both = game.GameManager = new GameStateManager(game, GameType.Lives, PositionFactors.Lives, TimeSpan.Zero, 0, 1);
                both.Kill(stats[2], null);
                both.TestEnd();
                both.Kill(stats[0], null);
                both.Kill(stats[1], null);
                both.TestEnd();
                Assert.True(both.GameOver);

                // The time rule adds up elapsed time: both updates give a total time of zero, and
                // 0.5 s plus 0.6 s passes the one-second limit only on the second.
                GameStateManager time = game.GameManager = new GameStateManager(game, GameType.Time, PositionFactors.Kills, TimeSpan.FromSeconds(1), 0, 3);
                time.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
                Assert.False(time.GameOver);
                time.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.6)));
                Assert.True(time.GameOver);
            }
        }

        [Fact]
        public void ControlSwitchSwapsUpWithDownAndLeftWithRightAndSlowSpeedWalks()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, false);
                harness.Frames(30);
                PlayableCharacter fighter = harness.Game.characters["Player 1"];
                Place(harness, fighter, -0.6f);
                // With the control switch, W makes the fighter duck and A moves it more than 0.1
                // to the right in ten frames with the run take.
                fighter.SetPowerUp(PowerUpType.ControlSwitch);

                harness.Hold(Keys.W);
                harness.Frames(3);
                Assert.Equal(MovementStatus.Duck, fighter.Actions.Status.Movement);
                harness.Hold();
                harness.Frames(5);
                float x = fighter.Position.X;
                harness.Hold(Keys.A);
                harness.Frames(10);
                Assert.True(fighter.Position.X > x + 0.1f);
                Assert.True(fighter.AnimPlayer.IsTakeRunning("Run"));

                // The slow speed power-up replaces the run take with the walk take within two
                // frames while A is still held.
                fighter.SetPowerUp(PowerUpType.SlowSpeed);
                harness.Frames(2);
                Assert.True(fighter.AnimPlayer.IsTakeRunning("Walk"));
                Assert.False(fighter.AnimPlayer.IsTakeRunning("Run"));
            }
        }

        [Fact]
        public void TheFightRuleGoesForAnOpponentWithinItsFightingDistanceOnlyDucksThereAndEndsOnceItIsOutOfReach()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, true);
                harness.Frames(30);
                GameBrariTro game = harness.Game;
                PlayableCharacter opponent = game.characters["Player 1"], fighter = game.characters["Player 2"];
                IntelligentPlayer ai = (IntelligentPlayer)game.players["Player 2"];
                // The fight rule built from the default gene is applied by hand right after
                // ai.Stop clears the controller, so the pressed buttons come from that one call.
                IBehaviourAlterer fight = new FightAlterer(new Dice()).FromGene(new DefaultGene());

                // With the opponent 0.4 to the right only right is pressed, 0.4 to the left only
                // left, and at 2.5 neither, which puts the fighting distance between 0.4 and 2.5.
                foreach (float side in new[] { 0.4f, -0.4f, 2.5f })
                {
                    fighter.CharPhysx.SetPosition(new Vector2(0, -0.5f), 0);
                    opponent.CharPhysx.SetPosition(new Vector2(side, -0.5f), 0);
                    harness.Frames(2);
                    ai.Stop();
                    fight.Alter(ai, fighter.Position, fighter, game);
                    Assert.Equal(side > 0 && side < 1, ai.ControllerStateActual[(int)VirtualPad.RIGHT]);
                    Assert.Equal(side < 0, ai.ControllerStateActual[(int)VirtualPad.LEFT]);
                }

                ai.Stop();
                Assert.False(ai.TurningBack);
                opponent.CharPhysx.SetPosition(new Vector2(0.4f, -0.5f), 0);
                harness.Frames(2);
                // The duck is chosen by chance through the dice, so the rule is applied up to 60
                // times until one call ducks.
                bool ducked = false;
                for (int i = 0; i < 60 && !ducked; i++)
                {
                    fight.Alter(ai, fighter.Position, fighter, game);
                    ducked = ai.ControllerStateActual[(int)VirtualPad.DUCK];
                }
                Assert.True(ducked);

                // a duck lowers the fighter out of its opponent's reach: the fight is over and it stands up again
                fight.Alter(ai, fighter.Position - new Vector2(0, 0.3f), fighter, game);
                // The lowered position is passed to the rule instead of moving the body, and that
                // alone makes it release the duck.
                Assert.False(ai.ControllerStateActual[(int)VirtualPad.DUCK]);
            }
        }

        [Fact]
        public void AnAiFighterStandingOnThePlatformItJumpedToRunsItsRulesAgain()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, true);
                harness.Frames(30);
                GameBrariTro game = harness.Game;
                PlayableCharacter fighter = game.characters["Player 2"];
                IntelligentPlayer ai = (IntelligentPlayer)game.players["Player 2"];
                // The opponent stands far off at 2.5 and the AI fighter at 0 before the jump to
                // the left starts from its platform's edge.
                Place(harness, game.characters["Player 1"], 2.5f);
                Place(harness, fighter, 0);
                ai.JumpLeft(fighter.Platform.edge);

                // its opponent is far off on the same ground: the fight rule lets go of the jump
                harness.Frame();
                Assert.False(ai.ControllerStateActual[(int)VirtualPad.JUMP]);
            }
        }

        [Fact]
        public void ThePlatformRuleTurnsAtARightEdgeWithNoLowerPlatformInReach()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, true);
                GameBrariTro game = harness.Game;
                PlayableCharacter fighter = game.characters["Player 2"];
                IntelligentPlayer ai = (IntelligentPlayer)game.players["Player 2"];
                BitGene gene = new DefaultGene();
                // Even with the gene's chance to fall down at 0.8, each of the twenty rounds below
                // must press left, so the turn does not come from the dice.
                gene.ChanceToFallDown = 0.8f;
                IBehaviourAlterer platform = new PlatformAlterer(new Dice()).FromGene(gene);
                // The fighter is dropped at (3.6, 1.2), and frames run for up to 5 seconds until
                // it stands on the platform named right.
                fighter.CharPhysx.SetPosition(new Vector2(3.6f, 1.2f), 0);
                Assert.True(harness.RunUntil(() => fighter.Platform != null && fighter.Platform.Config.Name == "right", 5));

                // the ground, the only lower platform, ends far left of the right platform's right end
                for (int i = 0; i < 20; i++)
                {
                    // GoRight sets the fighter moving right before each call, so a pressed left
                    // can only come from the rule at the platform's right edge.
                    ai.GoRight();
                    platform.Alter(ai, fighter.Platform.edge.Right, fighter, game);
                    Assert.True(ai.ControllerStateActual[(int)VirtualPad.LEFT]);
                }
            }
        }
    }
}
