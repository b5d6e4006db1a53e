/*
 * Drives touch input by calling TouchPanel's non-public static AddEvent through reflection and
 * running frames after each event so the game's components see it. The first test checks that
 * touch regions and thumbstick drags on a TouchController turn into gamepad bits. The second joins
 * a multicast group with a MulticastClient and lets a RemoteController send the touch state to it.
 * A RemotePhonePlayer reads that state, keeps it when a hand-built older packet arrives, and drops
 * to zero once no new state comes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Controller.Net;
using CyviTia.Phone.Net;
using CyviTia.XNA.RemoteController;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace BrariTro.Tests
{
    public class RemoteTests
    {
        /// <summary>
        /// GetMethod returns null if no overload takes exactly (int, TouchLocationState, Vector2),
        /// so each Invoke below would then throw.
        /// </summary>
        private static readonly MethodInfo AddTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        /// <summary>
        /// Only Touch changes this, so Drag and Release act on the latest press and only one touch
        /// is tracked at a time.
        /// </summary>
        private static int touchId;

        /// <summary>Touches the screen at the point (the mouse does the same when it stands in for a touch panel).</summary>
        private static void Touch(Game game, Point point)
        {
            // Pre-increment gives each press a new id, starting at 1.
            AddTouch.Invoke(null, new object[] { ++touchId, TouchLocationState.Pressed, point.ToVector2() });
            game.RunOneFrame();
        }

        private static void Drag(Game game, Point point)
        {
            AddTouch.Invoke(null, new object[] { touchId, TouchLocationState.Moved, point.ToVector2() });
            game.RunOneFrame();
        }

        private static void Release(Game game)
        {
            AddTouch.Invoke(null, new object[] { touchId, TouchLocationState.Released, Vector2.Zero });
            // Release runs a second frame where Touch and Drag run one.
            game.RunOneFrame();
            game.RunOneFrame();
        }

        /// <summary>
        /// Each VirtualPad value is a bit position, so Bits(LEFT, DUCK) is (1 &lt;&lt; LEFT) + (1
        /// &lt;&lt; DUCK). The sum matches a bitwise OR only when no button is passed twice, and
        /// the byte cast drops positions above 7.
        /// </summary>
        private static byte Bits(params VirtualPad[] buttons)
        {
            return (byte)buttons.Sum(b => 1 << (int)b);
        }

        [Fact]
        public void TouchesMapToGamepadBitsWithArrowsAndWithTheThumbstick()
        {
            using (TestGame game = new TestGame())
            {
                game.RunOneFrame();
                TouchController touch = new TouchController(game) { UseArrows = true };

                Touch(game, touch.Regions[(int)VirtualPad.RIGHT].Center);
                Assert.Equal(Bits(VirtualPad.RIGHT), touch.GetState().ConvertToByte());
                Release(game);
                // With arrows on, the up-left region sets both JUMP and LEFT.
                Touch(game, touch.UpLeftRegion.Center);
                Assert.Equal(Bits(VirtualPad.JUMP, VirtualPad.LEFT), touch.GetState().ConvertToByte());
                Release(game);

                touch.UseArrows = false;
                Touch(game, touch.Attack.Center);
                Assert.Equal(Bits(VirtualPad.ATTACK), touch.GetState().ConvertToByte());
                Release(game);
                Point center = touch.Thumbstick.Center;
                Touch(game, center);
                // Touching the thumbstick's centre sets no bits.
                Assert.Equal(0, touch.GetState().ConvertToByte());
                Drag(game, center + new Point(-15, 0));
                // A 15-pixel drag still sets nothing.
                Assert.Equal(0, touch.GetState().ConvertToByte());
                Drag(game, center + new Point(-30, 0));
                Drag(game, center + new Point(-30, 30));
                // Dragging to (-30, 30) from the centre sets LEFT and DUCK, so positive y maps to
                // DUCK.
                Assert.Equal(Bits(VirtualPad.LEFT, VirtualPad.DUCK), touch.GetState().ConvertToByte());
                Release(game);
                // Releasing puts the thumbstick back at ThumbstickDefault.
                Assert.Equal(touch.ThumbstickDefault, touch.Thumbstick);
            }
        }

        [Fact]
        public void ThePhonesStateReachesItsPlayerInOrderAndGoesStale()
        {
            const string group = "224.64.33.20";
            using (TestGame game = new TestGame())
            {
                game.RunOneFrame();
                TouchController touch = new TouchController(game) { UseArrows = true };
                MulticastClient client = new MulticastClient(game) { ClientName = "game" };
                try
                {
                    // the game is in the group before the phone joins it, as after "Find remote gamepad"
                    client.JoinGroup(group, 56982);
                    // SpinUntil's result is ignored; the loop below fails the test if the client
                    // is not InClub within 5 seconds.
                    SpinWait.SpinUntil(() => client.InClub, 5000);
                    RemoteController phone = new RemoteController(game, touch, group);
                    game.Components.Add(phone);
                    GroupMember pad = null;
                    Stopwatch watch = Stopwatch.StartNew();
                    // Polls a snapshot of Presence every 20 ms until a member named with "gamepad"
                    // appears and the client is InClub.
                    while ((pad = client.Presence.ToArray().FirstOrDefault(m => m.Name.Contains("gamepad"))) == null || !client.InClub)
                    {
                        Assert.True(watch.Elapsed.TotalSeconds < 5);
                        Thread.Sleep(20);
                    }
                    RemotePhonePlayer player = new RemotePhonePlayer("phone", pad.ID, client);

                    Touch(game, touch.Regions[(int)VirtualPad.RIGHT].Center);
                    // Gives the sent state time to arrive before Update reads it.
                    Thread.Sleep(100);
                    player.Update();
                    Assert.Equal(Bits(VirtualPad.RIGHT), player.ControllerStateActual.ConvertToByte());

                    // With the phone disabled, only the hand-built packet below reaches the
                    // player.
                    phone.Enabled = false;
                    // Carries ATTACK in Data[6] and 7 written at offset 1. The assertion after it
                    // expects the player to keep RIGHT rather than take these bits.
                    RawPacket older = new RawPacket(PacketType.GameState, pad.ID, 11);
                    older.Data[6] = Bits(VirtualPad.ATTACK);
                    older.SetInt32(1, 7);
                    client.Send(older);
                    Thread.Sleep(50);
                    player.Update();
                    Assert.Equal(Bits(VirtualPad.RIGHT), player.ControllerStateActual.ConvertToByte());

                    // Another 150 ms with no accepted state leaves the player at 0.
                    Thread.Sleep(150);
                    player.Update();
                    Assert.Equal(0, player.ControllerStateActual.ConvertToByte());
                    player.Dispose();
                }
                finally
                {
                    // Leaves the group even when an assertion has failed.
                    client.LeaveGroup();
                }
            }
        }
    }
}
