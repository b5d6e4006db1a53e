// The game's multicast client: UDP multicast on the interface named by the setting BRARITRO_NET_INTERFACE
// (default 127.0.0.1, which keeps every packet on this machine).
// Presence protocol: a PresenceRequest / PresenceResponse carries the sender's ID in the header and its name as content;
// a joining client asks with ID 0, collects the answers for JoinWait, takes the lowest free ID 1..15 and answers itself.
// Ping content: pinger's ID [6], sequence [7..10], Stopwatch timestamp [11..18]; a PingResponse echoes it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// Four threads touch this object: the caller's, the background receive thread, a thread-pool
    /// thread running FindID and one running any ping test. SyncRoot guards Presence, MyID, InClub
    /// and the swap of the socket field, and pingLock guards pingReplies.
    /// </summary>
    public class MulticastClient
    {
        /// <summary>
        /// FindID waits this long after its ID 0 request before choosing an ID. Answers arriving
        /// later are still added to Presence by UpdateMember but no longer affect the choice.
        /// </summary>
        private static readonly TimeSpan JoinWait = TimeSpan.FromMilliseconds(300);
        /// <summary>
        /// Pings are sent 100 ms apart and followed by a 500 ms wait, so a test collects for about
        /// 1.5 s.
        /// </summary>
        private const int PingCount = 10;

        /// <summary>
        /// Handlers for every packet type that Process does not consume itself, called in
        /// registration order until one returns true.
        /// </summary>
        private readonly List<Func<IMulticastPacket, bool>> processors = new List<Func<IMulticastPacket, bool>>();
        private readonly object pingLock = new object();
        /// <summary>
        /// Non-null only while RunPingTest is collecting; while it is null, incoming PingResponses
        /// are dropped.
        /// </summary>
        private List<PingReply> pingReplies;
        /// <summary>
        /// Null while not joined. FindID compares it by reference with the socket it started with,
        /// to tell that a leave or rejoin happened meanwhile.
        /// </summary>
        private Socket socket;
        private Thread receiveThread;
        private IPEndPoint groupEndPoint;
        private MulticastOption membership;

        /// <summary>
        /// Presence is created as a PresenceCollection because UpdateMember casts it back to call
        /// Refresh.
        /// </summary>
        public MulticastClient(Game game)
        {
            Presence = new PresenceCollection();
            SyncRoot = new object();
            game.Exiting += (sender, e) => LeaveGroup();
        }

        /// <summary>
        /// Raised with true on FindID's thread-pool thread and with false on the thread that called
        /// LeaveGroup, so handlers may not run on the game thread.
        /// </summary>
        public event Action<MulticastClient, bool> GroupMembershipChanged;
        /// <summary>
        /// Raised synchronously inside JoinGroup, which then returns without joining.
        /// </summary>
        public event Action<Exception> InitializationFailed;

        public string ClientName { get; set; }
        /// <summary>
        /// Stays 0 until FindID picks an ID; 0 marks a joiner's request, which members answer
        /// without recording.
        /// </summary>
        public byte MyID { get; private set; }
        /// <summary>
        /// Send drops every packet while this is false, so before FindID finishes only its raw
        /// request leaves the socket.
        /// </summary>
        public bool InClub { get; private set; }
        public object SyncRoot { get; private set; }
        /// <summary>
        /// Changed on the receive thread and FindID's thread under SyncRoot, so CollectionChanged
        /// fires on those threads and readers should lock SyncRoot.
        /// </summary>
        public ObservableCollection<GroupMember> Presence { get; private set; }

        /// <summary>
        /// Opens the socket and joins the group; the ID search runs in the background and ends with
        /// GroupMembershipChanged(true).
        /// </summary>
        public void JoinGroup(string address, int port)
        {
            // Joining again first closes the previous socket and waits for its receive thread, so
            // at most one socket is open.
            LeaveGroup();
            IPAddress localInterface;
            MulticastOption groupMembership;
            Socket s = null;
            try
            {
                localInterface = IPAddress.Parse(Environment.GetEnvironmentVariable("BRARITRO_NET_INTERFACE") ?? "127.0.0.1");
                groupMembership = new MulticastOption(IPAddress.Parse(address), localInterface);
                s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Address reuse lets several clients on one machine bind the same port.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Bound to the group address (Linux) so that groups sharing the port do not hear each other.
                s.Bind(new IPEndPoint(groupMembership.Group, port));
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, groupMembership);
                // Loopback is on, so the group's packets reach other clients on this machine and
                // this client's own packets come back to it; Process and ProcessPing compare
                // SenderID with MyID for that reason.
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localInterface.GetAddressBytes());
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
                // A time-to-live of 0 keeps the multicast datagrams on this host.
                if (IPAddress.IsLoopback(localInterface))
                    s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0);
            }
            catch (Exception ex)
            {
                // The fields are still unset at this point, so a failed join leaves the client out
                // of any group.
                if (s != null)
                    s.Close();
                if (InitializationFailed != null)
                    InitializationFailed(ex);
                return;
            }
            // The fields are assigned only after the socket is fully set up.
            socket = s;
            membership = groupMembership;
            groupEndPoint = new IPEndPoint(groupMembership.Group, port);
            receiveThread = new Thread(Receive) { IsBackground = true, Name = "MulticastClient" };
            // The socket is passed as state so the thread keeps reading the socket it was started
            // for, even after the field is cleared.
            receiveThread.Start(s);
            // The client's own Presence entry gets the configured interface address rather than an
            // observed source address.
            IPEndPoint myEndPoint = new IPEndPoint(localInterface, port);
            // FindID sleeps for JoinWait, so it runs on the thread pool and JoinGroup returns at
            // once.
            ThreadPool.QueueUserWorkItem(delegate { FindID(s, myEndPoint); });
        }

        public void LeaveGroup()
        {
            Socket s = socket;
            if (s == null)
                return;
            // Leave must go out before the state is cleared, because Send needs InClub and a
            // socket.
            if (InClub)
                Send(new RawPacket(PacketType.Leave, MyID, RawPacket.HeaderLength));
            // Clearing under SyncRoot makes a FindID still waiting see socket != s and abandon the
            // join.
            lock (SyncRoot)
            {
                socket = null;
                InClub = false;
                MyID = 0;
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, membership);
                s.Close();
                Presence.Clear();
            }
            // Closing the socket makes ReceiveFrom throw; Receive catches that, so its thread ends
            // and this wait returns.
            receiveThread.Join();
            if (GroupMembershipChanged != null)
                GroupMembershipChanged(this, false);
        }

        /// <summary>
        /// Sent with the client's own ID, so every member answers and also refreshes this client's
        /// entry.
        /// </summary>
        public void SendPresenceRequest()
        {
            Send(CreatePresencePacket(PacketType.PresenceRequest));
        }

        public void SendInfoRequest(string request)
        {
            Send(CreateTextPacket(PacketType.InfoRequest, request));
        }

        public void SendInfoResponse(string request, string response)
        {
            Send(InfoResponsePacket.Create(MyID, request, response));
        }

        public void SendMessage(string text)
        {
            Send(CreateTextPacket(PacketType.Message, text));
        }

        /// <summary>
        /// The socket is read once, so a concurrent LeaveGroup that clears the field does not null
        /// it during the call.
        /// </summary>
        public void Send(RawPacket packet)
        {
            Socket s = socket;
            if (InClub && s != null)
                s.SendTo(packet.Data, groupEndPoint);
        }

        public void AddPacketProcessor(Func<IMulticastPacket, bool> processor)
        {
            lock (processors)
            {
                processors.Add(processor);
            }
        }

        /// <summary>
        /// Delegate equality compares target and method, so registering the same method of the same
        /// object again is ignored.
        /// </summary>
        public void AddUniquePacketProcessor(Func<IMulticastPacket, bool> processor)
        {
            lock (processors)
            {
                if (!processors.Contains(processor))
                    processors.Add(processor);
            }
        }

        public void RemovePacketProcessor(Func<IMulticastPacket, bool> processor)
        {
            lock (processors)
            {
                processors.Remove(processor);
            }
        }

        /// <summary>
        /// Answers the pings of the other members.
        /// </summary>
        public bool ProcessPing(IMulticastPacket packet)
        {
            if (packet.Type != PacketType.Ping)
                return false;
            if (packet.SenderID != MyID)
            {
                RawPacket response = new RawPacket(PacketType.PingResponse, MyID, (ushort)packet.Data.Length);
                Array.Copy(packet.Data, RawPacket.HeaderLength, response.Data, RawPacket.HeaderLength, packet.Data.Length - RawPacket.HeaderLength);
                Send(response);
            }
            return true;
        }

        /// <summary>
        /// Returns null for an ID not in Presence, for example the 0 of a joiner.
        /// </summary>
        public GroupMember GetMemberLocked(byte id)
        {
            lock (SyncRoot)
            {
                return Presence.FirstOrDefault(m => m.ID == id);
            }
        }

        public GroupMember GetSender(IMulticastPacket packet)
        {
            return GetMemberLocked(packet.SenderID);
        }

        /// <summary>
        /// Pings the group in the background and writes the round trips to pingtest.log in isolated storage.
        /// </summary>
        public void PingTest()
        {
            ThreadPool.QueueUserWorkItem(delegate { RunPingTest(); });
        }

        /// <summary>
        /// PUTs the file to the log server (BRARITRO_LOG_SERVER, default 127.0.0.1:56990).
        /// </summary>
        public void UploadFile(Stream file, string name)
        {
            string server = Environment.GetEnvironmentVariable("BRARITRO_LOG_SERVER") ?? "127.0.0.1:56990";
            using (HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, "http://" + server + "/" + Uri.EscapeDataString(name)) { Content = new StreamContent(file) })
            using (HttpResponseMessage response = http.Send(request))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// The request goes out through s directly because Send refuses while InClub is false.
        /// Answers collected meanwhile by the receive thread decide the ID.
        /// </summary>
        private void FindID(Socket s, IPEndPoint myEndPoint)
        {
            try
            {
                // Asking with ID 0 makes members answer without adding this client, since Process
                // skips UpdateMember for sender 0.
                s.SendTo(new RawPacket(PacketType.PresenceRequest, 0, RawPacket.HeaderLength).Data, groupEndPoint);
            }
            catch (SocketException)
            {
                // the group was left while the search started
                return;
            }
            catch (ObjectDisposedException)
            {
                // the group was left before the search started
                return;
            }
            Thread.Sleep(JoinWait);
            lock (SyncRoot)
            {
                if (socket != s)
                    return;
                // Picks the lowest ID not in Presence: with members 1, 2 and 4, the result is 3.
                byte id = 1;
                while (Presence.Any(m => m.ID == id))
                    id++;
                MyID = id;
                Presence.Add(new GroupMember { ID = id, Name = ClientName, EndPoint = myEndPoint });
                InClub = true;
            }
            // Announces the new ID so every member adds this client.
            Send(CreatePresencePacket(PacketType.PresenceResponse));
            if (GroupMembershipChanged != null)
                GroupMembershipChanged(this, true);
        }

        /// <summary>
        /// The 64 KiB buffer holds any UDP datagram. Any socket error, or the close done by
        /// LeaveGroup, ends the loop quietly.
        /// </summary>
        private void Receive(object state)
        {
            Socket s = (Socket)state;
            byte[] buffer = new byte[65536];
            try
            {
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = s.ReceiveFrom(buffer, ref from);
                    // A datagram that FromDatagram rejects with null is dropped.
                    RawPacket packet = RawPacket.FromDatagram(buffer, length);
                    if (packet != null)
                        Process(packet, (IPEndPoint)from);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Runs on the receive thread. Presence, Leave and PingResponse packets stop here; every
        /// other type, Ping included, goes to the processors.
        /// </summary>
        private void Process(RawPacket packet, IPEndPoint from)
        {
            switch (packet.Type)
            {
                case PacketType.PresenceRequest:
                    if (packet.SenderID != 0)
                        UpdateMember(packet, from);
                    // Only a member that already has an ID answers, and it does not answer the
                    // echo of its own request.
                    if (InClub && packet.SenderID != MyID)
                        Send(CreatePresencePacket(PacketType.PresenceResponse));
                    return;
                case PacketType.PresenceResponse:
                    // The client's own response also comes back; it finds the client's existing
                    // entry and changes at most the name.
                    UpdateMember(packet, from);
                    return;
                case PacketType.Leave:
                    lock (SyncRoot)
                    {
                        GroupMember member = Presence.FirstOrDefault(m => m.ID == packet.SenderID);
                        // The client's own entry is never removed by a Leave carrying its ID.
                        if (member != null && member.ID != MyID)
                            Presence.Remove(member);
                    }
                    return;
                case PacketType.PingResponse:
                    lock (pingLock)
                    {
                        // Byte 6 holds the pinger's ID, which filters out responses to other
                        // members' pings. With a Frequency of 10,000,000 and a timestamp
                        // difference of 25,000 ticks, the result is 2.5 ms.
                        if (pingReplies != null && packet.Data[6] == MyID)
                        {
                            double ms = (Stopwatch.GetTimestamp() - BitConverter.ToInt64(packet.Data, 11)) * 1000.0 / Stopwatch.Frequency;
                            pingReplies.Add(new PingReply { Member = packet.SenderID, Sequence = packet.GetInt32(7), Milliseconds = ms });
                        }
                    }
                    return;
            }
            Func<IMulticastPacket, bool>[] current;
            lock (processors)
            {
                // The array is a snapshot, so a handler can add or remove handlers without
                // breaking this loop.
                current = processors.ToArray();
            }
            foreach (Func<IMulticastPacket, bool> processor in current)
            {
                if (processor(packet))
                    break;
            }
        }

        /// <summary>
        /// Only the name of a known member is updated; its endpoint stays as first recorded. A
        /// changed name raises a Reset, because the collection cannot see changes inside a
        /// GroupMember.
        /// </summary>
        private void UpdateMember(RawPacket packet, IPEndPoint from)
        {
            string name = packet.GetText(RawPacket.HeaderLength, packet.ContentSize);
            lock (SyncRoot)
            {
                GroupMember member = Presence.FirstOrDefault(m => m.ID == packet.SenderID);
                if (member == null)
                {
                    Presence.Add(new GroupMember { ID = packet.SenderID, Name = name, EndPoint = from });
                }
                else if (member.Name != name)
                {
                    member.Name = name;
                    ((PresenceCollection)Presence).Refresh();
                }
            }
        }

        private void RunPingTest()
        {
            List<PingReply> replies = new List<PingReply>();
            lock (pingLock)
            {
                // A test started later replaces this list, and the check below clears the field
                // only if it is still this test's list.
                pingReplies = replies;
            }
            for (int sequence = 0; sequence < PingCount; sequence++)
            {
                // 19 bytes, as the timestamp ends at byte 18.
                RawPacket ping = new RawPacket(PacketType.Ping, MyID, 19);
                ping.Data[6] = MyID;
                ping.SetInt32(sequence, 7);
                BitConverter.GetBytes(Stopwatch.GetTimestamp()).CopyTo(ping.Data, 11);
                Send(ping);
                Thread.Sleep(100);
            }
            // Replies arriving after this wait are no longer recorded.
            Thread.Sleep(500);
            lock (pingLock)
            {
                if (pingReplies == replies)
                    pingReplies = null;
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter log = new StreamWriter(store.CreateFile("pingtest.log")))
            {
                log.WriteLine("{0} pings sent by {1}. {2}", PingCount, MyID, ClientName);
                foreach (PingReply reply in replies)
                    log.WriteLine("member {0}, sequence {1}, {2:0.000} ms", reply.Member, reply.Sequence, reply.Milliseconds);
                // Members that never replied get no summary line.
                foreach (IGrouping<byte, PingReply> member in replies.GroupBy(r => r.Member))
                    log.WriteLine("member {0}: {1} replies, min {2:0.000} ms, avg {3:0.000} ms, max {4:0.000} ms", member.Key, member.Count(),
                        member.Min(r => r.Milliseconds), member.Average(r => r.Milliseconds), member.Max(r => r.Milliseconds));
            }
        }

        /// <summary>
        /// ClientName must be set; Encoding.GetBytes throws on a null string.
        /// </summary>
        private RawPacket CreatePresencePacket(PacketType type)
        {
            return CreateTextPacket(type, ClientName);
        }

        private RawPacket CreateTextPacket(PacketType type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // The total length is cast to ushort, so header plus text must stay within 65535
            // bytes.
            RawPacket packet = new RawPacket(type, MyID, (ushort)(RawPacket.HeaderLength + bytes.Length));
            bytes.CopyTo(packet.Data, RawPacket.HeaderLength);
            return packet;
        }

        private struct PingReply
        {
            public byte Member;
            public int Sequence;
            public double Milliseconds;
        }

        /// <summary>
        /// Presence that can tell its observers to reread it (Reset) when a member's name changes.
        /// </summary>
        private class PresenceCollection : ObservableCollection<GroupMember>
        {
            public void Refresh()
            {
                // Reset tells observers to reread the whole collection.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
