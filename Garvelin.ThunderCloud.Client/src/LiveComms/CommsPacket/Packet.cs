/*
 * Converts live-link messages to bytes and back. ToBytes writes the type byte and id, then lets
 * each subclass append its own fields through WriteFields. PacketFromBytes reads the first byte
 * and hands the whole array to the matching subclass's FromBytes. That method calls Open to skip
 * the type byte and read the id, then reads its fields in the same order WriteFields wrote them.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// One message on a live link. On the wire: the type byte, the id as 8 bytes, then the
    /// packet's own fields, all little-endian, strings length-prefixed UTF-8.
    /// </summary>
    [DataContract]
    public abstract class Packet
    {
        protected Packet(PacketType packetType, long packetId)
        {
            PacketType = packetType;
            PacketId = packetId;
        }

        /// <summary>
        /// Clock ticks of the packet's creation; also its key while it awaits an ack.
        /// </summary>
        [DataMember]
        public long PacketId { get; private set; }

        [DataMember]
        public PacketType PacketType { get; private set; }

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // The type byte must come first and the id second, because PacketFromBytes and
                // Open read them back in exactly that order.
                writer.Write((byte)PacketType);
                writer.Write(PacketId);
                WriteFields(writer);
                // The writer is flushed before ToArray so that every byte it has written is in the
                // stream.
                writer.Flush();
                return stream.ToArray();
            }
        }

        public int GetSize()
        {
            // Each call serialises the packet again; an AckPacket, for example, is 1 + 8 + 8 = 17
            // bytes.
            return ToBytes().Length;
        }

        protected abstract void WriteFields(BinaryWriter writer);

        /// <summary>
        /// Opens a message for reading after its type byte and returns its id.
        /// </summary>
        protected static BinaryReader Open(byte[] data, out long packetId)
        {
            // Offset 1 skips the type byte. The caller owns the returned reader and disposes it,
            // which also closes the stream.
            var reader = new BinaryReader(new MemoryStream(data, 1, data.Length - 1));
            packetId = reader.ReadInt64();
            return reader;
        }

        public static Packet PacketFromBytes(byte[] data)
        {
            // An empty array throws here, before any dispatch.
            var packetType = (PacketType)data[0];
            switch (packetType)
            {
                case PacketType.Ack: return AckPacket.FromBytes(data);
                case PacketType.Command: return CommandPacket.FromBytes(data);
                case PacketType.LOCATION: return LocationPacket.FromBytes(data);
                case PacketType.G4S_LOCATION: return G4sLocationPacket.FromBytes(data);
                case PacketType.GARVELIN_TRACKER_LOCATION: return SelneVelerLocationPacket.FromBytes(data);
                case PacketType.SIERRA3G: return SierraPacket.FromBytes(data);
                case PacketType.LOCATION2: return LocationPacket2.FromBytes(data);
                case PacketType.Playback: return PlaybackPacket.FromBytes(data);
                case PacketType.Line: return LinePacket.FromBytes(data);
                case PacketType.Line2: return LinePacket2.FromBytes(data);
                case PacketType.Delete: return DeletePacket.FromBytes(data);
                case PacketType.Text: return TextPacket.FromBytes(data);
                case PacketType.PrivateChat: return TextPacket2.FromBytes(data);
                case PacketType.Route: return RoutePacket.FromBytes(data);
                case PacketType.GroupInvite: return GroupInvitePacket.FromBytes(data);
                case PacketType.Notification: return NotificationPacket.FromBytes(data);
                // KeepAlive and Authenticate have no case, so they land here, as does any byte
                // outside the enum.
                default: throw new InvalidDataException("Unknown packet type " + packetType);
            }
        }
    }
}
