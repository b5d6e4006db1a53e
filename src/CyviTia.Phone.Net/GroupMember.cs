/*
 * Holds one group member's byte ID, name, network endpoint and whether it is ready to play.
 */
using System.Net;

namespace CyviTia.Phone.Net
{
    public class GroupMember
    {
        public byte ID { get; internal set; }
        public string Name { get; internal set; }
        public IPEndPoint EndPoint { get; internal set; }
        public bool ReadyToPlay { get; set; }
    }
}
