using System;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework;

namespace CyviTia.Phone.Net
{
    public class MulticastClient
    {
        public MulticastClient(Game game)
        {
            Presence = new ObservableCollection<GroupMember>();
            SyncRoot = new object();
        }

        public event Action<MulticastClient, bool> GroupMembershipChanged;
        public event Action<Exception> InitializationFailed;

        public string ClientName { get; set; }
        public byte MyID { get; private set; }
        public bool InClub { get; private set; }
        public object SyncRoot { get; private set; }
        public ObservableCollection<GroupMember> Presence { get; private set; }

        public void JoinGroup(string address, int port) { throw new NotImplementedException(); }
        public void LeaveGroup() { }
        public void SendPresenceRequest() { throw new NotImplementedException(); }
        public void SendInfoRequest(string request) { throw new NotImplementedException(); }
        public void SendInfoResponse(string request, string response) { throw new NotImplementedException(); }
        public void SendMessage(string text) { throw new NotImplementedException(); }
        public void Send(RawPacket packet) { throw new NotImplementedException(); }
        public void AddPacketProcessor(Func<IMulticastPacket, bool> processor) { }
        public void AddUniquePacketProcessor(Func<IMulticastPacket, bool> processor) { }
        public void RemovePacketProcessor(Func<IMulticastPacket, bool> processor) { }
        public bool ProcessPing(IMulticastPacket packet) { throw new NotImplementedException(); }
        public GroupMember GetMemberLocked(byte id) { throw new NotImplementedException(); }
        public GroupMember GetSender(IMulticastPacket packet) { throw new NotImplementedException(); }
        public void PingTest() { throw new NotImplementedException(); }
        public void UploadFile(Stream file, string name) { throw new NotImplementedException(); }
    }
}
