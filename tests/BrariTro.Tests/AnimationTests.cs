/*
 * Checks the skeletal animation player on the game's fighter model: each test builds a fresh
 * player over the skinning data, starts named takes, advances time in fixed steps and reads take
 * state, progress or bone world transforms. The step sizes bracket each take's length, so the
 * assertions fail if a take runs shorter or longer than they allow.
 */
using System;
using ExternalClasses.Animations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace BrariTro.Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// Builds the animations from the content manager that TestGame.Run hands over, then passes
        /// the test a new player and the skinning data, whose bone index map lets tests look up
        /// bones by name.
        /// </summary>
        private static void WithPlayer(Action<MultiAnimationPlayer, SkinningData> test)
        {
            TestGame.Run(content =>
            {
                var animations = new Animations(content);
                test(new MultiAnimationPlayer(animations), animations.skinningData);
            });
        }

        private static void Advance(MultiAnimationPlayer player, double seconds)
        {
            player.Update(TimeSpan.FromSeconds(seconds), true, Matrix.Identity);
        }

        [Fact]
        public void TakePlayedOnceStopsAtItsEnd()
        {
            WithPlayer((player, skeleton) =>
            {
                // The take still runs after 0.15 s and has stopped after 0.25 s in total, so its
                // length lies between those two times.
                player.StartTake("Crouch", true);
                Advance(player, 0.15);
                Assert.True(player.IsTakeRunning("Crouch"));
                Advance(player, 0.1);
                Assert.False(player.IsTakeRunning("Crouch"));
            });
        }

        [Fact]
        public void ProgressRisesFromZeroToOne()
        {
            WithPlayer((player, skeleton) =>
            {
                player.StartTake("Punch", true);
                Assert.Equal(0f, player.GetTakeProgress("Punch"));
                // Progress is elapsed time over length: 0.5 after 0.175 s puts the take at 0.35 s,
                // and 0.175 + 0.14 = 0.315 s gives 0.315 / 0.35 = 0.9.
                Advance(player, 0.175);
                Assert.Equal(0.5f, player.GetTakeProgress("Punch"), 3);
                Advance(player, 0.14);
                Assert.Equal(0.9f, player.GetTakeProgress("Punch"), 3);
            });
        }

        [Fact]
        public void TwoTakesMoveTheirOwnBones()
        {
            WithPlayer((player, skeleton) =>
            {
                // The right leg is read before any take starts, so the later comparison shows the
                // walk take moved it while the punch runs.
                Vector3 leg = player.GetWorldTransforms()[skeleton.BoneIndices["Leg_R"]].Backward;
                player.StartTake("Walk");
                player.StartTake("Punch", true);
                Advance(player, 0.15);
                Matrix[] world = player.GetWorldTransforms();
                Assert.True(player.IsTakeRunning("Walk") && player.IsTakeRunning("Punch"));
                Assert.NotEqual(leg, world[skeleton.BoneIndices["Leg_R"]].Backward);
                Assert.True(world[skeleton.BoneIndices["Hand_R_0"]].Translation.Y < -1.5f);
            });
        }

        [Fact]
        public void PunchMovesTheRightFistForwardAndBack()
        {
            WithPlayer((player, skeleton) =>
            {
                int hand = skeleton.BoneIndices["Hand_R_0"];
                Vector3 rest = player.GetWorldTransforms()[hand].Translation;
                player.StartTake("Punch", true);
                Advance(player, 0.15);
                // At 0.15 s the hand sits between 1.8 and 2.5 lower on Y than at rest; by 0.4 s in
                // total the punch has ended and the hand is back exactly at rest.
                Assert.InRange(rest.Y - player.GetWorldTransforms()[hand].Translation.Y, 1.8f, 2.5f);
                Advance(player, 0.25);
                Assert.Equal(rest, player.GetWorldTransforms()[hand].Translation);
            });
        }
    }
}
