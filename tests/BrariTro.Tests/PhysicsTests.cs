/*
 * Each fact starts an Arena match through GameHarness and advances a fixed number of frames so the
 * fighters settle. It then moves Player 1 with its physics motor, held keys or SetPosition, and
 * checks the platform it rests on, its position, whether a respawn point is occupied, and its
 * power-up status.
 */
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Levels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>The physics the fighters rest on, in a running match of two idle keyboard players on the Arena.</summary>
    public class PhysicsTests
    {
        [Fact]
        public void AFighterStandsOnItsPlatformAndTheMotorRollsItBothWays()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, false);
                // Thirty frames let the fighter settle before its standing height is taken as the
                // reference.
                harness.Frames(30);
                PlayableCharacter fighter = harness.Game.characters["Player 1"];
                float standing = fighter.Position.Y;

                harness.Frames(60);
                Assert.Equal("left", fighter.Platform.Config.Name);
                Assert.Equal(0.55f + 0.49f, standing, 1);
                // Sixty frames later, the fighter must be on the platform named left, with its
                // height unchanged to two decimals.
                Assert.Equal(standing, fighter.Position.Y, 2);

                float x = fighter.Position.X;
                fighter.CharPhysx.MotorMoveLeft();
                harness.Frames(10);
                Assert.True(fighter.Position.X < x - 0.1f);

                x = fighter.Position.X;
                fighter.CharPhysx.MotorMoveRight();
                // Each direction must move the fighter more than 0.1 in X over the frames given.
                harness.Frames(20);
                Assert.True(fighter.Position.X > x + 0.1f);

                // After MotorStop, twenty frames are allowed for the fighter to come to rest; X
                // must then stay the same to two decimals over ten more frames.
                fighter.CharPhysx.MotorStop();
                harness.Frames(20);
                x = fighter.Position.X;
                harness.Frames(10);
                Assert.Equal(x, fighter.Position.X, 2);
            }
        }

        [Fact]
        public void AJumpLiftsAFighterOntoThePlatformAbove()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, false);
                harness.Frames(30);
                PlayableCharacter fighter = harness.Game.characters["Player 1"];
                // Placed where twenty frames bring it down onto the platform named ground.
                fighter.CharPhysx.SetPosition(new Vector2(-2.2f, -0.5f), 0);
                harness.Frames(20);
                Assert.Equal("ground", fighter.Platform.Config.Name);

                harness.Hold(Keys.W, Keys.A);
                harness.Frames(35);
                // Hold with no keys releases W and A, and ten more frames let the fighter land
                // before its platform is read.
                harness.Hold();
                harness.Frames(10);

                Assert.Equal("left", fighter.Platform.Config.Name);
                Assert.True(fighter.Position.Y > 1f);
            }
        }

        [Fact]
        public void SensorsReportFightersAndTheirLeaving()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.StartMatch("Arena", "Frag limit", false, false);
                harness.Frames(30);
                GameBrariTro game = harness.Game;
                PlayableCharacter fighter = game.characters["Player 1"];

                // A respawn point placed at the fighter's position must be occupied two frames
                // later and free once the fighter is moved away.
                RespawnPoint point = new RespawnPoint(game, fighter.Position);
                harness.Frames(2);
                Assert.False(point.Free);
                fighter.CharPhysx.SetPosition(new Vector2(-0.5f, -0.5f), 0);
                harness.Frames(2);
                Assert.True(point.Free);

                PowerUp powerUp = game.ActualLevel.PowerupItems[0];
                powerUp.TimeToVisible = 0;
                harness.Frames(2);
                Assert.True(powerUp.Visible);
                // NextType is read before contact, so the assertion compares against the type the
                // power-up was about to give. Touching the power-up must apply that effect and
                // hide it.
                PowerUpType given = powerUp.NextType;
                fighter.CharPhysx.SetPosition(new Vector2(powerUp.Config.Transforms.Translation.X, powerUp.Config.Transforms.Translation.Y), 0);
                harness.Frames(2);
                Assert.Equal(given, fighter.Actions.Status.PowerUpEffect);
                Assert.False(powerUp.Visible);
            }
        }
    }
}
