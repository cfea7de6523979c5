/*
 * Names one earlier item for removal by its packet id, carried as a single 8-byte long after the
 * packet's own id.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// Deletes the whiteboard item whose id is TargetPacketId.
    /// </summary>
    [DataContract]
    public class DeletePacket : Packet
    {
        public DeletePacket(long packetId, long targetPacketId) : base(PacketType.Delete, packetId)
        {
            TargetPacketId = targetPacketId;
        }

        [DataMember]
        public long TargetPacketId { get; private set; }

        public static DeletePacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // A body shorter than 8 bytes makes ReadInt64 throw EndOfStreamException rather
                // than return a partial id.
                return new DeletePacket(packetId, reader.ReadInt64());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(TargetPacketId);
        }
    }
}
