/*
 * These are the values stored in a RawPacket's first byte, which tells a receiver how to read the
 * content that follows the header.
 */
namespace CyviTia.Phone.Net
{
    /// <summary>
    /// The first byte of every packet.
    /// </summary>
    public enum PacketType : byte
    {
        PresenceRequest = 1,
        PresenceResponse = 2,
        Leave = 3,
        Ping = 4,
        Message = 5,
        PingResponse = 6,
        InfoRequest = 7,
        InfoResponse = 8,
        ReadyPacketType = 9,
        UnReadyPacketType = 10,
        ReadyRequestPacketType = 11,
        Data = 12,
        DataBroadcast = 13,
        GameState = 14
    }
}
