/*
 * RawPacket implements this view of a packet: its header fields and typed reads from its byte
 * buffer.
 */
namespace CyviTia.Phone.Net
{
    public interface IMulticastPacket
    {
        PacketType Type { get; }
        byte SenderID { get; }
        ushort ContentSize { get; }
        byte[] Data { get; }
        string GetText(ushort offset, ushort length);
        int GetInt32(ushort offset);
    }
}
