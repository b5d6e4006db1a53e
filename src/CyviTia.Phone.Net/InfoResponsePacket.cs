/*
 * Lays out and reads an InfoResponse packet's content. The content is a length byte for the
 * request, then the request text, then the response text, all UTF-8. Create writes this layout
 * into a RawPacket. The constructor reads it back from a packet's whole byte array, header
 * included. The response takes whatever remains of the content size. For example, request "a" and
 * response "ok" give a 10-byte packet with content size 4: byte 6 holds 1, the request is at 7,
 * and the response is the 2 bytes at 8.
 */
using System;
using System.Text;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// The content of an info response: the request's length byte, the request, then the response.
    /// </summary>
    public class InfoResponsePacket
    {
        public InfoResponsePacket(byte[] data)
        {
            // This is the header's content size, which excludes the six header bytes but includes
            // the request length byte.
            int size = BitConverter.ToUInt16(data, 2);
            int requestLength = data[RawPacket.HeaderLength];
            int start = RawPacket.HeaderLength + 1;
            Request = Encoding.UTF8.GetString(data, start, requestLength);
            Response = Encoding.UTF8.GetString(data, start + requestLength, size - 1 - requestLength);
        }

        public string Request { get; private set; }
        public string Response { get; private set; }

        public static RawPacket Create(byte senderId, string request, string response)
        {
            byte[] req = Encoding.UTF8.GetBytes(request), resp = Encoding.UTF8.GetBytes(response);
            // The total length passed here makes the RawPacket constructor store a content size of
            // 1 + request bytes + response bytes.
            RawPacket packet = new RawPacket(PacketType.InfoResponse, senderId, (ushort)(RawPacket.HeaderLength + 1 + req.Length + resp.Length));
            packet.Data[RawPacket.HeaderLength] = (byte)req.Length;
            req.CopyTo(packet.Data, RawPacket.HeaderLength + 1);
            resp.CopyTo(packet.Data, RawPacket.HeaderLength + 1 + req.Length);
            return packet;
        }
    }
}
