using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// The server's answer to a packet: AckId is the id of the packet it received.
    /// </summary>
    [DataContract]
    public class AckPacket : Packet
    {
        public AckPacket(long packetId, long ackId) : base(PacketType.Ack, packetId)
        {
            AckId = ackId;
        }

        [DataMember]
        public long AckId { get; private set; }

        public static AckPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                return new AckPacket(packetId, reader.ReadInt64());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(AckId);
        }
    }
}
