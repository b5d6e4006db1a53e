/*
 * Runs the lobby for a multiplayer game over one of eight multicast groups, either as the master
 * that creates a session or as a slave that joins one. The master fills GameInfo with the settings
 * and answers InfoRequest packets from it. A slave polls for each missing key on a 100 ms timer
 * until every key has arrived, then raises GameInfoDownloadSuccess. Both sides exchange
 * ready/unready packets, and GameSessionReady is raised once every present member is ready. Packet
 * processors hand their results to WorkItemScheduler, so GameInfo, readiness and the events change
 * only in scheduled callbacks; Close resets GameInfo, processors, timers and the ready flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviTia.Phone.Net;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace BrariTro.Episode1.Controller.Net
{
    public class GameSession
    {
        /// <summary>
        /// None means no group has been joined; in this state Ready changes and readiness packets
        /// are ignored.
        /// </summary>
        public enum ConnectionType
        {
            None,
            Master,
            Slave
        }

        #region Members
        MulticastClient client;
        string[] addresses = new string[] { "224.64.32.8", "224.64.32.9", "224.64.32.10", "224.64.32.11", "224.64.32.12", "224.64.32.13", "224.64.32.14", "224.64.32.15" };
        /// <summary>
        /// Keys a slave must download, filled in the constructor from the class's public const
        /// strings.
        /// </summary>
        string[] requests;
        bool ready = false;
        XNATimer timerDownload;
        /// <summary>
        /// Together with repeated, this counts how many ticks in a row the same key has been
        /// requested, so a key that is never answered ends the download.
        /// </summary>
        string lastSentRquest;
        int repeated;
        object SyncRoot;
        Game game;
        XNATimer timerCheckReadiness;
        /// <summary>
        /// One reused header-only packet for ready/unready messages; only its sender ID and type
        /// change between sends.
        /// </summary>
        RawPacket packet;
        #endregion
        #region Constructor
        public GameSession(MulticastClient client, Game game)
        {
            GameInfo = new Dictionary<string, string>();
            this.client = client;
            this.game = game;
            this.client.GroupMembershipChanged += new Action<MulticastClient, bool>(client_GroupMembershipChanged);
            // Reflection picks every public field that is a compile-time constant, which here
            // means the six key strings at the end of the class, so adding a public const adds a
            // key that slaves will request.
            requests = GetType().GetFields().Where(field => field.IsLiteral).Select(field => field.GetValue(this).ToString()).ToArray();
            // Requests go out at one key per 100 ms tick.
            timerDownload = new XNATimer(game) { Interval = TimeSpan.FromMilliseconds(100) };
            timerDownload.Tick += new EventHandler(timerDownload_Tick);
            timerCheckReadiness = new XNATimer(game) { Interval = TimeSpan.FromSeconds(15) };
            timerCheckReadiness.Tick += new EventHandler(timerCheckReadiness_Tick);
            SyncRoot = new object();
            packet = new RawPacket(RawPacket.HeaderLength);
        }

        void timerCheckReadiness_Tick(object sender, EventArgs e)
        {
        }

        void timerDownload_Tick(object sender, EventArgs e)
        {
            try
            {
                // First throws InvalidOperationException once GameInfo holds every key, and the
                // catch below treats that as the end of the download.
                string req = requests.Where(itm => !GameInfo.ContainsKey(itm)).First();
                client.SendInfoRequest(req);
                // Example: the first send of a key leaves repeated at 0 and each later tick on the
                // same key adds one. The 32nd send in a row makes it 31, which is past the limit
                // of 30, about 3.2 s at the 100 ms interval, and failure is reported.
                if (lastSentRquest == req)
                {
                    repeated++;
                    if (repeated > 30)
                    {
                        WorkItemScheduler.Current.Schedule(new WorkItem1<bool>()
                        {
                            Callback = FireDownloadSuccess,
                            Arg1 = false
                        }, 0);
                    }
                }
                else
                {
                    repeated = 0;
                }
                lastSentRquest = req;
            }
            catch
            {
                // Reached when no key is missing or when sending throws; success is reported only
                // if every key is present.
                WorkItemScheduler.Current.Schedule(new WorkItem1<bool>()
                {
                    Callback = FireDownloadSuccess,
                    Arg1 = requests.All(itm => GameInfo.ContainsKey(itm))
                }, 0);
            }
        }

        private void FireDownloadSuccess(bool success)
        {
            timerDownload.Stop();
            if (GameInfoDownloadSuccess != null)
            {
                GameInfoDownloadSuccess(this, success);
            }
        }
        #endregion
        #region Public Methods
        public void CreateGameSession(int addressPreset, string clientName, string level, string playerCount, string gameType, string livesNumber, string levelTime, string fragLimit)
        {
            client.ClientName = clientName;
            // Close clears GameInfo, so the settings must be stored after it and not before.
            Close();
            SetGameInfo(Level, level);
            SetGameInfo(PlayerCount, playerCount);
            SetGameInfo(GameType, gameType);
            SetGameInfo(LivesNumber, livesNumber);
            SetGameInfo(LevelTime, levelTime);
            SetGameInfo(FragLimit, fragLimit);

            // The master answers info requests and does not register ProcessInfoResponse.
            client.AddPacketProcessor(ProcessInfoRequest);
            client.AddPacketProcessor(ProcessReadinessPacket);
            // Set before JoinGroup so that the membership handler takes the master branch when the
            // join is reported.
            Connection = ConnectionType.Master;

            // Master and slaves use the same fixed port, so only the address preset tells sessions
            // apart.
            client.JoinGroup(addresses[addressPreset], 56982);
        }

        public string GetAddress(int index){return addresses[index];}

        public void JoinGameSession(int address, string clientName)
        {
            // A repeated join while already a slave skips Close, so GameInfo and the processors
            // registered by the earlier call are kept.
            if (Connection != ConnectionType.Slave)
            {
                Close();
            }            
            client.ClientName = clientName;
            client.AddUniquePacketProcessor(ProcessInfoResponse);
            client.AddUniquePacketProcessor(ProcessReadinessPacket);
            client.JoinGroup(addresses[address], 56982 );
            if (client.InClub)
            {
                client.SendPresenceRequest();
            }
            Connection = ConnectionType.Slave;
        }

        /// <summary>
        /// Broadcasts the current ready flag; called by the Ready setter and in answer to a ready
        /// request from another member.
        /// </summary>
        public void SendReadinessPacket()
        {
            if (Connection != ConnectionType.None)
            {
                packet.SenderID = client.MyID;
                packet.Type = ready ? PacketType.ReadyPacketType : PacketType.UnReadyPacketType;
                client.Send(packet);
            }
        }

        /// <summary>
        /// The ready field is reset directly rather than through Ready, so no unready packet is
        /// sent; Connection is already None at that point.
        /// </summary>
        public void Close()
        {
            timerDownload.Stop();
            timerCheckReadiness.Stop();
            client.LeaveGroup();
            GameInfo.Clear();
            Connection = ConnectionType.None;
            Hold();
            ready = false;
        }

        /// <summary>
        /// Removes all three processors without leaving the group or clearing GameInfo, so this
        /// session's packets stop being handled while membership stays.
        /// </summary>
        public void Hold()
        {
            client.RemovePacketProcessor(ProcessInfoResponse);
            client.RemovePacketProcessor(ProcessInfoRequest);
            client.RemovePacketProcessor(ProcessReadinessPacket);
        }
        #endregion        
        #region Other Methods
        /// <summary>
        /// On the master, creation counts as successful only when Presence.Count is 1 or less. The
        /// callback receives !success, so a count of 2 gives false and closes the session, while a
        /// count of 1 gives true.
        /// </summary>
        void client_GroupMembershipChanged(MulticastClient client, bool joined)
        {
            if (Connection == ConnectionType.Master && joined)
            {
                bool success = false;
                lock (client.SyncRoot)
                {
                    success = joined && client.Presence.Count > 1;
                    WorkItemScheduler.Current.Schedule(new WorkItem1<bool>()
                    {
                        Arg1 = !success,
                        Callback = FireCreateGameSessionSuccess
                    }, 0);
                }
            }
            // A slave starts downloading GameInfo and the readiness timer once its join is
            // reported.
            if (Connection == ConnectionType.Slave && joined)
            {
                SendInfoRequests();
                timerCheckReadiness.Start();
            }
        }

        /// <summary>
        /// On failure Close runs before the event is raised, so handlers see Connection as None and
        /// the group already left.
        /// </summary>
        private void FireCreateGameSessionSuccess(bool success)
        {
            if (!success)
            {
                Close();
            }
            else
            {
                timerCheckReadiness.Start();
            }
            if (CreateGameSessionSuccess != null)
            {
                CreateGameSessionSuccess(this, success);
            }
        }

        void SendInfoRequests()
        {            
            // Resetting repeated gives the first key a fresh retry count; lastSentRquest keeps its
            // old value.
            repeated = 0;
            timerDownload.Start();            
        }

        /// <summary>
        /// Returns true for any InfoRequest it deals with, including this client's own looped-back
        /// request, which it ignores.
        /// </summary>
        bool ProcessInfoRequest(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.InfoRequest)
            {
                if (client.MyID == packet.SenderID)
                    return true;
                // The content after the header is the requested key. An unknown key makes the
                // indexer throw KeyNotFoundException, which is logged, and the method returns
                // false.
                String req = packet.GetText(RawPacket.HeaderLength, packet.ContentSize);
                try
                {
                    String resp = GameInfo[req];                    
                    client.SendInfoResponse(req, resp);
                    Console.WriteLine("{0} -> {1}", req, resp);
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return false;
                }
            }
            else return false;
        }

        bool ProcessInfoResponse(IMulticastPacket packet)
        {
            if (packet.Type == PacketType.InfoResponse)
            {
                if (client.MyID == packet.SenderID)
                    return true;
                // The response is decoded here, but GameInfo is changed only in the scheduled
                // InfoResponse callback.
                InfoResponsePacket response = new InfoResponsePacket(packet.Data);
                WorkItemScheduler.Current.Schedule(new WorkItem1<InfoResponsePacket>()
                {
                    Arg1 = response,
                    Callback = InfoResponse
                }, 0);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Storing the key lets the next download tick move on to the next missing key.
        /// </summary>
        private void InfoResponse(InfoResponsePacket reponse)
        {
            String req = reponse.Request;
            SetGameInfo(req, reponse.Response);
            if (GameInfoChanged != null)
            {
                GameInfoChanged(req);
            }
        }

        /// <summary>
        /// Ready and unready packets are passed on with the sender ID. A ready request from another
        /// member is answered with this side's own state and is not passed on.
        /// </summary>
        bool ProcessReadinessPacket(IMulticastPacket packet)
        {
            bool pready;
            switch (packet.Type)
            {
                case PacketType.UnReadyPacketType: pready = false; break;
                case PacketType.ReadyPacketType: pready = true; break;
                case PacketType.ReadyRequestPacketType:
                    if(client.MyID != packet.SenderID) SendReadinessPacket();
                    return true;
                default: return false;
            }
            WorkItemScheduler.Current.Schedule(new WorkItem2<bool, byte>()
            {
                Callback = ReadinessCallback,
                Arg1 = pready,
                Arg2 = packet.SenderID,
            }, 0);
            return true;
        }

        /// <summary>
        /// Unknown IDs are ignored, and ReadinessChanged fires only on a real change. The all-ready
        /// check runs on every ready packet, so GameSessionReady can be raised more than once.
        /// </summary>
        private void ReadinessCallback(bool pready, byte id)
        {
            var member = client.GetMemberLocked(id);
            if (member == null)
            {
                return;
            }
            if (member.ReadyToPlay != pready)
            {
                member.ReadyToPlay = pready;
                if (ReadinessChanged != null) ReadinessChanged(member);
            }
            if (pready)
            {
                // Example: with three members present and two already ready, a ready packet from
                // the third makes readyCount 3, which equals Presence.Count, and GameSessionReady
                // is raised.
                int readyCount = client.Presence.Count(m => m.ReadyToPlay);
                if (readyCount == client.Presence.Count && GameSessionReady != null)
                {
                    GameSessionReady(this);
                }
            }
        }

        #endregion
        #region Properties
        public Dictionary<string, string> GameInfo { get; private set; }
        public ConnectionType Connection { get; private set; }
        #endregion
        #region Other Auxiliary Methods
        /// <summary>
        /// Inserts or overwrites, so repeated responses for a key keep the latest value.
        /// </summary>
        void SetGameInfo(string req, string response)
        {
            if (GameInfo.ContainsKey(req))
            {
                GameInfo[req] = response;
            }
            else
            {
                GameInfo.Add(req, response);
            }
        }
        #endregion

        #region Events

        public event Action<String> GameInfoChanged;
        public event Action<GameSession, bool> CreateGameSessionSuccess;
        public event Action<GameSession, bool> GameInfoDownloadSuccess;
        public event Action<GameSession> GameSessionReady;
        public event Action<GroupMember> ReadinessChanged;
        #endregion

        /// <summary>
        /// Setting is ignored while Connection is None, and a packet is sent only when the value
        /// actually changes.
        /// </summary>
        public bool Ready
        {
            get { return ready; }
            set 
            {
                if (Connection != ConnectionType.None)
                {
                    if (value != ready)
                    {
                        ready = value;
                        SendReadinessPacket();
                    }
                } 
            }
        }
        /// <summary>
        /// These values are both the GameInfo keys and the text sent in info requests, and the
        /// constructor collects them through reflection.
        /// </summary>
        public const string Level = "Level";
        public const string PlayerCount = "PlayerCount";
        public const string GameType = "GameType";
        public const string LivesNumber = "LivesNumber";
        public const string LevelTime = "LevelTime";
        public const string FragLimit = "FragLimit";

        
    }
}
