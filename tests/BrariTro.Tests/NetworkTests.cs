/*
 * Exercises multicast group membership, packet delivery and GameSession setup between clients on
 * the local machine, plus the frame-driven work-item helpers. Most facts go through WithPair,
 * which joins two named clients to a group and waits until both are in it before the body runs,
 * then leaves with both even on failure. WaitFor polls a condition for up to five seconds and,
 * when given a WorkItemScheduler, updates its workers by hand because no game loop runs. Packet
 * processors on the receiving client feed either a BlockingCollection through Collect or the calls
 * list through Record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller.Net;
using BrariTro.Episode1.Utils;
using CyviTia.Phone.Net;
using Microsoft.Xna.Framework;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// MulticastClient, GameSession and game-state packets over multicast on 127.0.0.1, plus the work item helpers.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Every fact uses this port with its own group address, so facts do not receive each
        /// other's traffic.
        /// </summary>
        private const int Port = 56983;
        /// <summary>
        /// Filled by the First, Stop and Never processors. It is only touched under its own lock,
        /// because Calls reads it while processors may be appending to it.
        /// </summary>
        private readonly List<string> calls = new List<string>();

        /// <summary>
        /// Once both have joined, each client must hold a different ID in 1 to 15, list both
        /// members, and resolve the other's ID to its name.
        /// </summary>
        [Fact]
        public void JoiningClientsGetDistinctIdsAndSeeEachOther()
        {
            WithPair("224.64.33.1", (a, b) =>
            {
                Assert.Equal(2, b.Presence.Count);
                Assert.NotEqual(a.MyID, b.MyID);
                Assert.InRange(a.MyID, 1, 15);
                Assert.InRange(b.MyID, 1, 15);
                Assert.Equal("B", a.GetMemberLocked(b.MyID).Name);
                Assert.Equal("A", b.GetMemberLocked(a.MyID).Name);
            });
        }

        /// <summary>
        /// A new ClientName is only seen by the other side after SendPresenceRequest. The fact
        /// waits for the new name at a and expects at least one Reset change on a's Presence; the
        /// |= keeps that result even if events of other kinds follow.
        /// </summary>
        [Fact]
        public void NameChangeReachesTheOthers()
        {
            WithPair("224.64.33.2", (a, b) =>
            {
                bool reset = false;
                a.Presence.CollectionChanged += (s, e) => reset |= e.Action == NotifyCollectionChangedAction.Reset;
                b.ClientName = "Bob";
                b.SendPresenceRequest();
                Assert.True(WaitFor(() => a.GetMemberLocked(b.MyID).Name == "Bob"));
                Assert.True(reset);
            });
        }

        /// <summary>
        /// The handler keeps only the last action, and the wait also requires that an action was
        /// seen. The fact expects that last change to be a Remove, the old ID to resolve to null,
        /// and b to report that it is no longer in the club.
        /// </summary>
        [Fact]
        public void LeavingRemovesTheMemberFromTheOthers()
        {
            WithPair("224.64.33.3", (a, b) =>
            {
                byte id = b.MyID;
                NotifyCollectionChangedAction? action = null;
                a.Presence.CollectionChanged += (s, e) => action = e.Action;
                b.LeaveGroup();
                Assert.True(WaitFor(() => a.Presence.Count == 1 && action != null));
                Assert.Equal(NotifyCollectionChangedAction.Remove, action);
                Assert.Null(a.GetMemberLocked(id));
                Assert.False(b.InClub);
            });
        }

        /// <summary>
        /// Twenty join-and-leave pairs in a row cut the ID search short each time. After a 500 ms
        /// pause, a normal join must still reach InClub, and the fact fails if any cycle throws.
        /// </summary>
        [Fact]
        public void LeavingRightAfterJoiningStopsTheIdSearchQuietly()
        {
            using (Game game = new TestGame())
            {
                MulticastClient client = new MulticastClient(game) { ClientName = "A" };
                for (int i = 0; i < 20; i++)
                {
                    client.JoinGroup("224.64.33.7", Port);
                    client.LeaveGroup();
                }
                Thread.Sleep(500);
                client.JoinGroup("224.64.33.7", Port);
                Assert.True(WaitFor(() => client.InClub));
                client.LeaveGroup();
            }
        }

        /// <summary>
        /// The log is deleted first so the assertion only sees output from this run. b registers
        /// ProcessPing so it answers pings, and the second PingTest starts 300 ms into the first.
        /// After 2.5 s, the log must contain a line for member b's ID.
        /// </summary>
        [Fact]
        public void APingTestStartedWhileAnotherRunsWritesItsLog()
        {
            WithPair("224.64.33.8", (a, b) =>
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists("pingtest.log"))
                        store.DeleteFile("pingtest.log");
                    b.AddPacketProcessor(b.ProcessPing);
                    a.PingTest();
                    Thread.Sleep(300);
                    a.PingTest();
                    Thread.Sleep(2500);
                    using (StreamReader log = new StreamReader(store.OpenFile("pingtest.log", FileMode.Open)))
                    {
                        Assert.Contains("member " + b.MyID + ": ", log.ReadToEnd());
                    }
                }
            });
        }

        /// <summary>
        /// Calling AddUniquePacketProcessor twice registers First only once. Trace for message "1":
        /// First returns false, so the chain goes on to Stop, which returns true, so Never is not
        /// called. After First is removed, message "2" reaches only Stop, which gives First, Stop,
        /// Stop.
        /// </summary>
        [Fact]
        public void ProcessorsRunInOrderUntilOneReturnsTrue()
        {
            WithPair("224.64.33.4", (a, b) =>
            {
                b.AddUniquePacketProcessor(First);
                b.AddUniquePacketProcessor(First);
                b.AddPacketProcessor(Stop);
                b.AddPacketProcessor(Never);
                a.SendMessage("1");
                Assert.True(WaitFor(() => Calls().Length >= 2));
                b.RemovePacketProcessor(First);
                a.SendMessage("2");
                Assert.True(WaitFor(() => Calls().Length >= 3));
                Assert.Equal(new[] { "First", "Stop", "Stop" }, Calls());
            });
        }

        /// <summary>
        /// The text carries non-ASCII characters, so the check covers the text encoding both ways.
        /// It is read back from offset 6 with the packet's ContentSize, and GetSender maps the
        /// sender ID to a's name.
        /// </summary>
        [Fact]
        public void ChatMessageArrivesAsType5WithItsText()
        {
            WithPair("224.64.33.5", (a, b) =>
            {
                BlockingCollection<IMulticastPacket> received = Collect(b);
                a.SendMessage("Hello żółw");
                IMulticastPacket packet;
                Assert.True(received.TryTake(out packet, 5000));
                Assert.Equal((PacketType)5, packet.Type);
                Assert.Equal("Hello żółw", packet.GetText((ushort)6, packet.ContentSize));
                Assert.Equal("A", b.GetSender(packet).Name);
            });
        }

        /// <summary>
        /// Three packets of different GameStatePacketType are sent from a, and b is expected to
        /// decode them in send order, with each field compared to what was set.
        /// </summary>
        [Fact]
        public void GameStatePacketsKeepTheirFieldsOnTheWire()
        {
            WithPair("224.64.33.6", (a, b) =>
            {
                BlockingCollection<IMulticastPacket> received = Collect(b);
                GameStatePacket respawn = new GameStatePacket
                {
                    Packet = new RawPacket { SenderID = a.MyID, Type = PacketType.Data },
                    Type = GameStatePacketType.NextCharacterRespawn
                };
                respawn.CharacterRespawn = new Vector2(1.5f, -2.25f);
                respawn.KilledBy = 3;
                respawn.Sequence = 41;
                // The singles written at 11 and 15 are read back together by GetVector(11) as (4,
                // -8), so the vector's X and Y sit in consecutive four-byte slots.
                GameStatePacket state = new GameStatePacket { Packet = new RawPacket { SenderID = a.MyID, Type = PacketType.Data, ContentSize = 13 } };
                state.Type = GameStatePacketType.CharacterStateR;
                state.SetSingle(4f, 11);
                state.SetSingle(-8f, 15);
                state.Sequence = 42;
                GameStatePacket stats = new GameStatePacket
                {
                    Packet = new RawPacket((ushort)(GameStatePacket.ExtendedHeaderLength + 4)) { SenderID = a.MyID, Type = PacketType.Data },
                    Type = GameStatePacketType.CharacterStatistics
                };
                stats.Stats_Deaths = 1;
                stats.Stats_Lives = 2;
                stats.Stats_Kills = 3;
                stats.Stats_KillStreak = 4;
                a.Send(respawn.Packet);
                a.Send(state.Packet);
                a.Send(stats.Packet);

                GameStatePacket got = Next(received);
                Assert.Equal(a.MyID, got.Packet.SenderID);
                Assert.Equal(GameStatePacketType.NextCharacterRespawn, got.Type);
                Assert.Equal(41, got.Sequence);
                Assert.Equal(new Vector2(1.5f, -2.25f), got.CharacterRespawn);
                Assert.Equal(3, got.KilledBy);
                got = Next(received);
                Assert.Equal(GameStatePacketType.CharacterStateR, got.Type);
                Assert.Equal(42, got.Sequence);
                Assert.Equal(new Vector2(4f, -8f), got.GetVector(11));
                got = Next(received);
                Assert.Equal(GameStatePacketType.CharacterStatistics, got.Type);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { got.Stats_Deaths, got.Stats_Lives, got.Stats_Kills, got.Stats_KillStreak });
            });
        }

        /// <summary>
        /// A scheduler with four workers is passed to every WaitFor, so session work items advance
        /// while polling. The master creates session 7, and the slave joins it and must download
        /// the same level, player count, game type and frag limit values. Once both set Ready, each
        /// session raises GameSessionReady. Close runs on both even when an assertion fails.
        /// </summary>
        [Fact]
        public void SlaveDownloadsGameInfoAndBothSessionsGetReady()
        {
            using (Game game = new TestGame())
            {
                WorkItemScheduler scheduler = new WorkItemScheduler(game, 4);
                GameSession master = new GameSession(new MulticastClient(game), game);
                GameSession slave = new GameSession(new MulticastClient(game), game);
                bool created = false, downloaded = false, masterReady = false, slaveReady = false;
                master.CreateGameSessionSuccess += (s, success) => created = success;
                slave.GameInfoDownloadSuccess += (s, success) => downloaded = success;
                master.GameSessionReady += s => masterReady = true;
                slave.GameSessionReady += s => slaveReady = true;
                try
                {
                    master.CreateGameSession(7, "Master", "Map2", "2", "Frag limit", "3", "5", "10");
                    Assert.True(WaitFor(() => created, scheduler));
                    slave.JoinGameSession(7, "Slave");
                    Assert.True(WaitFor(() => downloaded, scheduler));
                    Assert.Equal("Map2", slave.GameInfo[GameSession.Level]);
                    Assert.Equal("2", slave.GameInfo[GameSession.PlayerCount]);
                    Assert.Equal("Frag limit", slave.GameInfo[GameSession.GameType]);
                    Assert.Equal("10", slave.GameInfo[GameSession.FragLimit]);
                    master.Ready = true;
                    slave.Ready = true;
                    Assert.True(WaitFor(() => masterReady && slaveReady, scheduler));
                }
                finally
                {
                    master.Close();
                    slave.Close();
                }
            }
        }

        /// <summary>
        /// The game's private client field is read by reflection so that it can join the same group
        /// as a second client. Once both are in the group, the player count is set to 2 and the
        /// network controller menu fills its rows, with Other's name in row 1. Rows 0 and 1 get
        /// different model indices, so the final asserts would catch a swap: Me must get row 0's
        /// model and Other must get row 1's.
        /// </summary>
        [Fact]
        public void ANetworkMatchGivesEachMemberTheCharacterOfItsChoosePlayerRow()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameBrariTro game = harness.Game;
                MulticastClient own = (MulticastClient)typeof(GameBrariTro).GetField("client", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
                MulticastClient other = new MulticastClient(game) { ClientName = "Other" };
                try
                {
                    // the other member joins first and takes the lowest ID
                    other.JoinGroup("224.64.33.9", Port);
                    Assert.True(WaitFor(() => other.InClub));
                    own.ClientName = "Me";
                    own.JoinGroup("224.64.33.9", Port);
                    Assert.True(WaitFor(() => own.InClub && own.Presence.Count == 2));
                    game.ListPlayerCount.SelectedValue = "2";
                    game.InitializeControllerMenu_Network();
                    Assert.Equal("Other", game.PlayerNames[1].Text);
                    game.ListCharacterModels[0].SelectedIndex = 2;
                    game.ListCharacterModels[1].SelectedIndex = 3;

                    game.InitializeGame_Network("Maps/level1.xml");

                    Assert.Equal(game.ListCharacterModels[0].SelectedValue.ModelName, game.characters["Me"].preset.ModelName);
                    Assert.Equal(game.ListCharacterModels[1].SelectedValue.ModelName, game.characters["Other"].preset.ModelName);
                }
                finally
                {
                    other.LeaveGroup();
                    own.LeaveGroup();
                }
            }
        }

        /// <summary>
        /// Schedule does not run the item. The first Update runs it and the second finds nothing
        /// left, so runs ends at 1.
        /// </summary>
        [Fact]
        public void OneTimeWorkerRunsAScheduledItemOnceOnTheNextUpdate()
        {
            using (Game game = new TestGame())
            {
                OneTimeWorker worker = new OneTimeWorker(game);
                int runs = 0;
                worker.Schedule(new WorkItem { Callback = () => runs++ });
                Assert.Equal(0, runs);
                worker.Update(new GameTime());
                worker.Update(new GameTime());
                Assert.Equal(1, runs);
            }
        }

        /// <summary>
        /// The interval is three target frame times, and only the first worker is updated, nine
        /// times, which must give 3 ticks. After Stop, nine more updates add none.
        /// </summary>
        [Fact]
        public void XnaTimerTicksEveryIntervalUntilStopped()
        {
            using (Game game = new TestGame())
            {
                WorkItemScheduler scheduler = new WorkItemScheduler(game, 4);
                XNATimer timer = new XNATimer(game) { Interval = TimeSpan.FromTicks(game.TargetElapsedTime.Ticks * 3) };
                int ticks = 0;
                timer.Tick += (s, e) => ticks++;
                timer.Start();
                for (int i = 0; i < 9; i++)
                    scheduler.Workers[0].Update(new GameTime());
                Assert.Equal(3, ticks);
                timer.Stop();
                for (int i = 0; i < 9; i++)
                    scheduler.Workers[0].Update(new GameTime());
                Assert.Equal(3, ticks);
            }
        }

        /// <summary>
        /// a joins alone and must reach InClub before b joins, and the body only runs once a also
        /// lists b. The finally block leaves with both, so a failed assertion does not keep the
        /// clients in the group.
        /// </summary>
        private static void WithPair(string group, Action<MulticastClient, MulticastClient> test)
        {
            using (Game game = new TestGame())
            {
                MulticastClient a = new MulticastClient(game) { ClientName = "A" };
                MulticastClient b = new MulticastClient(game) { ClientName = "B" };
                try
                {
                    a.JoinGroup(group, Port);
                    Assert.True(WaitFor(() => a.InClub));
                    b.JoinGroup(group, Port);
                    Assert.True(WaitFor(() => b.InClub && a.Presence.Count == 2));
                    test(a, b);
                }
                finally
                {
                    a.LeaveGroup();
                    b.LeaveGroup();
                }
            }
        }

        /// <summary>
        /// Returns false after 5000 ms instead of throwing, so callers wrap it in Assert.True. The
        /// condition is checked before each pass, so a condition that is already true returns at
        /// once without updating any worker.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, WorkItemScheduler scheduler = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 5000)
                    return false;
                if (scheduler != null)
                {
                    foreach (OneTimeWorker worker in scheduler.Workers)
                        worker.Update(new GameTime());
                }
                Thread.Sleep(10);
            }
            return true;
        }

        private static BlockingCollection<IMulticastPacket> Collect(MulticastClient client)
        {
            BlockingCollection<IMulticastPacket> received = new BlockingCollection<IMulticastPacket>();
            // Returning true stops the processor chain, so any processor added after this one does
            // not see the packets.
            client.AddPacketProcessor(p => { received.Add(p); return true; });
            return received;
        }

        private static GameStatePacket Next(BlockingCollection<IMulticastPacket> received)
        {
            IMulticastPacket packet;
            // Waits up to five seconds; the cast expects the received packet to be a RawPacket.
            Assert.True(received.TryTake(out packet, 5000));
            return new GameStatePacket { Packet = (RawPacket)packet };
        }

        private string[] Calls()
        {
            lock (calls)
            {
                return calls.ToArray();
            }
        }

        /// <summary>
        /// Returns the given result, which decides whether later processors in the chain run.
        /// </summary>
        private bool Record(string name, bool result)
        {
            lock (calls)
            {
                calls.Add(name);
            }
            return result;
        }

        private bool First(IMulticastPacket packet)
        {
            return Record("First", false);
        }

        private bool Stop(IMulticastPacket packet)
        {
            return Record("Stop", true);
        }

        private bool Never(IMulticastPacket packet)
        {
            return Record("Never", true);
        }
    }
}
