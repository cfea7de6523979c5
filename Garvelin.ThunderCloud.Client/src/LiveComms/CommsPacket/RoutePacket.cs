/*
 * Carries only the recipient's 4-byte user id after the packet id; the route itself is not part of
 * this packet's body.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A route sent to one user.
    /// </summary>
    [DataContract]
    public class RoutePacket : Packet
    {
        public RoutePacket(long packetId, int recipientId) : base(PacketType.Route, packetId)
        {
            RecipientId = recipientId;
        }

        [DataMember]
        public int RecipientId { get; private set; }

        public static RoutePacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // A body shorter than 4 bytes makes ReadInt32 throw EndOfStreamException.
                return new RoutePacket(packetId, reader.ReadInt32());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(RecipientId);
        }
    }
}
