/*
 * Turns local character state into broadcast packets during a networked match and applies packets
 * from other players to their characters. GameStatePacket is a view over a RawPacket's byte array,
 * with a subtype at byte 6, a sequence number at bytes 7-10 and named fields at fixed offsets
 * after that. One view is reused for each outgoing kind, and one more is pointed at each received
 * packet in turn. MultiplayerController, as a GameComponent, sends the local position on every
 * second Update and respawn data on every fourth while the local character is dead. Incoming Data
 * and GameState packets are matched to a NetStats entry by sender ID and applied through
 * WorkItemScheduler callbacks, and a member leaving Presence ends the game.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyviTia.Phone.Net;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Levels;
using System.ComponentModel;
using BrariTro.Util;

namespace BrariTro.Episode1.Controller.Net
{
    public class GameStatePacket
    {
        /// <summary>
        /// The subtype byte at 6 plus four sequence bytes at 7-10 make five bytes ending at offset
        /// 10, so payloads start at ExtendedHeaderLength, 11.
        /// </summary>
        public const ushort SequenceLength = 5;
        public const ushort ExtendedHeaderLength = 11;
        private RawPacket packet;

        public RawPacket Packet
        {
            get { return packet; }
            set { packet = value; }
        }
        public GameStatePacketType Type
        {
            // The setter writes into packet.Data, so Packet must be assigned before Type, as every
            // object initializer in this file does.
            get { return (GameStatePacketType)packet.Data[6]; }
            set
            {
                packet.Data[6] = (byte)value;
                // ContentSize is set per subtype: 2+4+4+4 = 14 for respawns, 9+2 = 11 for power-up
                // resets and 9 for statistics. Other subtypes leave it unchanged, so their sender
                // sets it itself.
                switch (value)
                {
                    case GameStatePacketType.NextCharacterRespawn : packet.ContentSize = (ushort)(2 + 4 + 4 + 4); break;
                    case GameStatePacketType.PowerupReset         : packet.ContentSize = (ushort)(9 + 2);          break;
                    case GameStatePacketType.CharacterStatistics  : packet.ContentSize = (ushort)9;                break;
                }
            }
        }
        public int Sequence
        {
            get { return packet.GetInt32(7); }
            set { packet.SetInt32(value, 7); }
        }

        /// <summary>
        /// The respawn point is two floats at 11 and 15, the same offsets the character-state
        /// packets use for position.
        /// </summary>
        public Vector2 CharacterRespawn
        {
            get { return new Vector2(packet.GetSingle(11), packet.GetSingle(15)); }
            set { SetSingle(value.X, 11); SetSingle(value.Y, 15); }
        }
        /// <summary>
        /// Byte 19 holds the killer's ID; the receiver treats 0 or an unknown ID as no killer.
        /// </summary>
        public byte KilledBy
        {
            get { return packet.Data[19]; }
            set { packet.Data[19] = value; }
        }

        /// <summary>
        /// The power-up fields reuse offsets 11, 12 and 16, which other subtypes use for other
        /// data, so they only hold meaning when Type is PowerupReset.
        /// </summary>
        public byte PowerUpID
        {
            get { return packet.Data[11]; }
            set { packet.Data[11] = value; }
        }
        public PowerUpType NextPowerUpType
        {
            get { return (PowerUpType)packet.Data[12]; }
            set { packet.Data[12] = (byte)value; }
        }
        public float NextPowerUpTime
        {
            set { SetSingle(value, 16); }
            get { return packet.GetSingle(16); }
        }

        /// <summary>
        /// The statistics take the four bytes 11-14, one byte each, so counts above 255 do not fit.
        /// </summary>
        public byte Stats_Deaths
        {
            get { return packet.Data[GameStatePacket.ExtendedHeaderLength]; }
            set { packet.Data[GameStatePacket.ExtendedHeaderLength] = value; }
        }
        public byte Stats_Lives
        {
            get { return packet.Data[GameStatePacket.ExtendedHeaderLength+1]; }
            set { packet.Data[GameStatePacket.ExtendedHeaderLength+1] = value; }
        }
        public byte Stats_Kills
        {
            get { return packet.Data[GameStatePacket.ExtendedHeaderLength + 2]; }
            set { packet.Data[GameStatePacket.ExtendedHeaderLength + 2] = value; }
        }
        public byte Stats_KillStreak
        {
            get { return packet.Data[GameStatePacket.ExtendedHeaderLength+3]; }
            set { packet.Data[GameStatePacket.ExtendedHeaderLength+3] = value; }
        }

        //Auxiliar methods
        public void SetSingle(float value, int offset)
        {
            // Writes the four bytes BitConverter gives, in the machine's byte order, starting at
            // offset; the array needs room for offset+4 bytes.
            byte[] floatBytes = BitConverter.GetBytes(value);
            Array.Copy(floatBytes, 0, packet.Data, offset, floatBytes.Length);
        }
        public Vector2 GetVector(ushort offset)
        {
            // Reads two consecutive floats, X at offset and Y at offset+4.
            return new Vector2(packet.GetSingle(offset), packet.GetSingle((ushort)(offset + 4)));
        }
    }
    public class MultiplayerController : GameComponent
    {
        MulticastClient client;
        GameBrariTro game;
        /// <summary>
        /// Set by the local character's Killed event and cleared by Respawned; while it is true,
        /// Update also sends respawn packets.
        /// </summary>
        bool killed;
        PlayableCharacter localCharacter;
        Dictionary<byte, NetStats> players;
        GameSession session;
        int nextQueue = 0;
        /// <summary>
        /// Counts Update calls and decides which packets go out on each one.
        /// </summary>
        int queueCycles = 0;
        /// <summary>
        /// One running sequence number, starting at 1, shared by every outgoing packet kind that
        /// sets Sequence.
        /// </summary>
        int gameStateSequenceSend;

        //Packets
        GameStatePacket packetPowerup;
        GameStatePacket packetRespawn;
        GameStatePacket packetCharState;
        /// <summary>
        /// Pointed at each incoming Data packet so it can be read; the fields are copied out before
        /// the handler returns.
        /// </summary>
        GameStatePacket tempPacket;
        GameStatePacket packetStats;

        Queue<PowerUp>[] powerupBroadcast;

        /// <summary>
        /// Preallocated work items for character-state updates, 256 per player. Receiving takes one
        /// under spinlock, and Queue.Dequeue throws if none is left.
        /// </summary>
        volatile Queue<WorkItem3<Vector2, float, int>> workItemPool;
        SpinLock spinlock;

        public Dictionary<byte, NetStats> Players { get { return players; } }
        public MultiplayerController(GameBrariTro game, MulticastClient client, GameSession session)
            : base(game)
        {
            this.game = game;
            this.client = client;
            players = new Dictionary<byte, NetStats>();
            spinlock = new SpinLock(100);
            killed = false;

            workItemPool = new Queue<WorkItem3<Vector2, float, int>>(256 * game.PlayerCount);
            for (int i = 0; i < 256 * game.PlayerCount; i++)
            {
                workItemPool.Enqueue(new WorkItem3<Vector2, float, int>()
                {
                    Pool = workItemPool
                });
            }
            this.session = session;
            gameStateSequenceSend = 1;

            NetStats stat;
            // Every player gets a NetStats entry keyed by ID, and incoming packets are matched
            // against it by SenderID; only the local character's events are hooked.
            foreach (NetPlayer p in this.game.players.Values)
            {
                stat = new NetStats()
                {
                    Player = p,
                    Character = game.characters[p.Name],
                    LastSequence = 0,
                    ID = p.ID
                };
                players.Add(p.ID, stat);
                if (stat.Character.IsLocal)
                {                    
                    localCharacter = stat.Character;
                    localCharacter.Killed += new Action<PlayableCharacter>(character_Killed);
                    localCharacter.Respawned += new Action<PlayableCharacter>(character_Respawned);
                    localCharacter.Statistics.PropertyChanged += new PropertyChangedEventHandler(Statistics_PropertyChanged);
                }
            }

            this.client.Presence.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Presence_CollectionChanged);
            //Setup packets
            packetStats = new GameStatePacket()
            {
                Packet = new RawPacket((ushort)(GameStatePacket.ExtendedHeaderLength + 4))
                {
                    SenderID = client.MyID,
                    Type = PacketType.Data
                },
                Type = GameStatePacketType.CharacterStatistics
            };

            // The power-up buffer is 27 bytes, which leaves room for the float at 16-19.
            packetPowerup = new GameStatePacket()
            {
                Packet = new RawPacket((ushort)(27))
                {
                    SenderID = client.MyID,
                    Type = PacketType.Data
                },
                Type = GameStatePacketType.PowerupReset
            };
            packetPowerup.Packet.Type = PacketType.Data;


            // The respawn packet takes its ContentSize from the Type setter.
            packetRespawn = new GameStatePacket()
            {
                Packet = new RawPacket()
                {
                    SenderID = client.MyID,
                    Type = PacketType.Data
                },
                Type = GameStatePacketType.NextCharacterRespawn
            };
            packetRespawn.Packet.Type = PacketType.Data;
            

            packetCharState = new GameStatePacket()
            {
                Packet = new RawPacket()
                {
                    SenderID = client.MyID
                }
            };
            // Character-state subtypes do not set ContentSize, so it is fixed here at 13, and the
            // subtype itself is set on every send.
            packetCharState.Packet.ContentSize = 13;
            packetCharState.Packet.Type = PacketType.Data;

            tempPacket = new GameStatePacket();

            // Registered last, once tempPacket and players exist, because the processors use both.
            this.client.AddPacketProcessor(ProcessGameStatePacket);
            this.client.AddPacketProcessor(ProcessControllerStatePacket);
        }

        /// <summary>
        /// Any removal from Presence ends the match, and the scheduled callback unsubscribes the
        /// handler. Unsubscribing with a new delegate works because delegates compare by target and
        /// method.
        /// </summary>
        void Presence_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                WorkItemScheduler.Current.ScheduleSynchronized(new WorkItem()
                {
                    Callback = delegate()
                    {
                        client.Presence.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Presence_CollectionChanged);
                        game.EndGame();
                        game.MM.ShowMessageBox("Some players left the game.", false);
                    }
                }, 0);
            }
        }

        void Statistics_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void PowerUp_Reset(PowerUp pup)
        {            
            powerupBroadcast[0].Enqueue(pup);
        }

        void character_Respawned(PlayableCharacter character)
        {
            killed = false;
        }

        void character_Killed(PlayableCharacter victim)
        {
            killed = true;
        }

        /// <summary>
        /// GameState packets with at least 5 content bytes are passed whole to the sending player's
        /// NetPlayer.Update; packets from unknown senders return true without any effect.
        /// </summary>
        bool ProcessControllerStatePacket(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.GameState && packet.ContentSize >= 5)
            {
                NetStats sender;
                if (!players.TryGetValue(packet.SenderID, out sender))
                {
                    return true;
                }
                WorkItemScheduler.Current.Schedule(new WorkItem1<IMulticastPacket>()
                {
                    Arg1 = packet,
                    Callback = sender.Player.Update
                }, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Data packets that are too short, are not a RawPacket or come from an unknown sender
        /// return true without any effect.
        /// </summary>
        bool ProcessGameStatePacket(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.Data)
            {
                RawPacket raw = packet as RawPacket;
                NetStats stat;
                if (raw == null || raw.Data == null || raw.Data.Length < GameStatePacket.ExtendedHeaderLength
                    || !players.TryGetValue(packet.SenderID, out stat))
                {
                    return true;
                }
                tempPacket.Packet = raw;
                int dataLength = raw.Data.Length;
                // The sequence is read once and stored in LastSequence for every accepted packet,
                // whatever its subtype.
                int seq = tempPacket.Sequence;
                switch (tempPacket.Type)
                {
                    case GameStatePacketType.NextCharacterRespawn:
                        // Own packets are skipped, and 20 bytes are needed because KilledBy sits
                        // at byte 19.
                        if (client.MyID != stat.ID && dataLength >= 20)
                        {
                            try
                            {

                                // All arguments are read from tempPacket now, while it still
                                // points at this packet; Vector2 is a struct, so the callback gets
                                // a copy.
                                WorkItemScheduler.Current.ScheduleSynchronized(new WorkItem3<Vector2, PlayableCharacter, int>()
                                {
                                    Callback = stat.Character.NextRespawn,
                                    Arg1 = tempPacket.CharacterRespawn,
                                    Arg3 = seq,
                                    Arg2 = (tempPacket.KilledBy > 0) && players.ContainsKey(tempPacket.KilledBy) ?
                                            players[tempPacket.KilledBy].Character : null
                                }, 0);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        break;
                    case GameStatePacketType.CharacterStateL:
                    case GameStatePacketType.CharacterStateR:
                        // 19 bytes are enough to cover the Y float at bytes 15-18.
                        if (stat.ID != client.MyID && dataLength >= 19)
                        {

                            spinlock.Lock();
                            WorkItem3<Vector2, float, int> itm = workItemPool.Dequeue();
                            spinlock.Unlock();

                            itm.Arg1 = tempPacket.GetVector(11);
                            // This mirrors SendLocalCharacterState: a sender whose Direction is -1
                            // sends CharacterStateR, which arrives here as -1, and any other
                            // direction is sent as L and arrives as 1.
                            itm.Arg2 = tempPacket.Type == GameStatePacketType.CharacterStateL ? 1 : -1;
                            itm.Arg3 = tempPacket.Sequence;
                            itm.Callback = stat.Character.SetState;
                            WorkItemScheduler.Current.ScheduleSynchronized(itm, 0);
                        }
                        break;
                    case GameStatePacketType.CharacterStatistics:
                        break;
                }
                stat.LastSequence = seq;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: for queueCycles 0, 1, 2 and 3, position goes out on 0 and 2, and on 3 a respawn
        /// packet also goes out if killed. Respawn packets then repeat on 7, 11 and so on until
        /// Respawned clears the flag.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            //If killed, update every 4 update cycles until player is respawned
            if (killed && queueCycles % 4 == 3)
            {
                SendRewpawnState();
            }
            //Update the character's state every two cycles            
            if (queueCycles % 2 == 0)
            {
                SendLocalCharacterState();
            }
            

            queueCycles++;
        }

        /// <summary>
        /// Character's state includes Position and whether the character is moving left or right
        /// </summary>
        private void SendLocalCharacterState()
        {
            // X at 11 and Y at 15 match the offsets the receiver reads with GetVector(11).
            packetCharState.Type = localCharacter.Direction == -1f ? GameStatePacketType.CharacterStateR : GameStatePacketType.CharacterStateL;
            packetCharState.SetSingle(localCharacter.Position.X, 11);
            packetCharState.SetSingle(localCharacter.Position.Y, 15);
            packetCharState.Sequence = gameStateSequenceSend++;
            client.Send(packetCharState.Packet);
        }

        private void SendPowerupState(PowerUp pup)
        {
            // Index is cast to byte, so only values 0-255 arrive unchanged.
            packetPowerup.PowerUpID = (byte)pup.Index;
            packetPowerup.NextPowerUpType = pup.NextType;
            packetPowerup.NextPowerUpTime = pup.TimeToVisible;
            packetPowerup.Sequence = gameStateSequenceSend++;
            client.Send(packetPowerup.Packet);

        }

        private void SendStatistics()
        {
            // The statistics are cast to byte, and this packet carries no sequence number.
            packetStats.Stats_Deaths = (byte)localCharacter.Statistics.Deaths;
            packetStats.Stats_Kills = (byte)localCharacter.Statistics.Kills;
            packetStats.Stats_KillStreak = (byte)localCharacter.Statistics.KillStreak;
            packetStats.Stats_Lives = (byte)localCharacter.Statistics.Lives;
            client.Send(packetStats.Packet);

        }

        /// <summary>
        /// Sends the respawn point from the local statistics and the SessionID of the last
        /// character touched, or 0 when there is none, which receivers read as no killer.
        /// </summary>
        private void SendRewpawnState()
        {

            packetRespawn.CharacterRespawn = localCharacter.Statistics.NextRespawn;
            if (localCharacter.LastContactWith != null)
            {
                packetRespawn.KilledBy = localCharacter.LastContactWith.SessionID;
            }
            else
            {
                packetRespawn.KilledBy = 0;
            }
            packetRespawn.Sequence = gameStateSequenceSend++;
            client.Send(packetRespawn.Packet);
        }
        /// <summary>
        /// Undoes the client registrations made in the constructor and empties the work-item pool
        /// and the player table.
        /// </summary>
        public void Dispose()
        {
            client.Presence.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Presence_CollectionChanged);
            client.RemovePacketProcessor(ProcessControllerStatePacket);
            client.RemovePacketProcessor(ProcessGameStatePacket);
            workItemPool.Clear();
            players.Clear();
        }
    }
}
