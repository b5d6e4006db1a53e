/*
 * Reads and writes the fixed packet format directly in one byte array. The header fields are
 * properties over bytes 0 to 3, and the marker bytes are written by every constructor.
 * FromDatagram checks a received buffer before wrapping a copy of it. GetText, GetInt32, SetInt32
 * and GetSingle take offsets into the whole array, so content reads start at HeaderLength.
 */
using System;
using System.Text;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// A datagram: a 6-byte header (type, sender ID, content size, two marker bytes) and the content from offset 6.
    /// </summary>
    public class RawPacket : IMulticastPacket
    {
        public const ushort HeaderLength = 6;
        private const byte Marker1 = 0x42, Marker2 = 0x54;

        /// <summary>
        /// The default 32-byte packet has a content size of 26.
        /// </summary>
        public RawPacket()
            : this((ushort)32)
        {
        }

        public RawPacket(ushort length)
        {
            Data = new byte[length];
            Data[4] = Marker1;
            Data[5] = Marker2;
            // The content size is the array length minus the header, so a length below 6 would not
            // fit the header.
            ContentSize = (ushort)(length - HeaderLength);
        }

        public RawPacket(PacketType type, byte senderId, ushort length)
            : this(length)
        {
            Type = type;
            SenderID = senderId;
        }

        /// <summary>
        /// A received datagram; null when it is not one of ours.
        /// </summary>
        public static RawPacket FromDatagram(byte[] data, int length)
        {
            if (length < HeaderLength || data[4] != Marker1 || data[5] != Marker2)
                return null;
            // This constructor writes a content size of length - 6. The copy then overwrites bytes
            // 2 and 3 with the sender's value, which the next check tests.
            RawPacket packet = new RawPacket((ushort)length);
            Array.Copy(data, packet.Data, length);
            // A packet that claims more content than the datagram carried is dropped. A smaller
            // claim is accepted.
            if (packet.ContentSize > length - HeaderLength)
                return null;
            return packet;
        }

        public byte[] Data { get; private set; }

        public PacketType Type
        {
            get { return (PacketType)Data[0]; }
            set { Data[0] = (byte)value; }
        }

        public byte SenderID
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }

        public ushort ContentSize
        {
            // The content size is stored in BitConverter's byte order for this machine, at bytes 2
            // and 3.
            get { return BitConverter.ToUInt16(Data, 2); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 2); }
        }

        public string GetText(ushort offset, ushort length)
        {
            return Encoding.UTF8.GetString(Data, offset, length);
        }

        public int GetInt32(ushort offset)
        {
            return BitConverter.ToInt32(Data, offset);
        }

        public void SetInt32(int value, ushort offset)
        {
            BitConverter.GetBytes(value).CopyTo(Data, offset);
        }

        public float GetSingle(ushort offset)
        {
            return BitConverter.ToSingle(Data, offset);
        }
    }
}
