/*
 * Carries one user's drawn line as a list of points: user id, a 16-bit point count, then 8 bytes
 * per point.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A whiteboard line in the first format: the drawing user and its points.
    /// </summary>
    [DataContract]
    public class LinePacket : Packet
    {
        public LinePacket(long packetId, int userId, List<LinePoint> points) : base(PacketType.Line, packetId)
        {
            UserId = userId;
            Points = points;
        }

        [DataMember]
        public int UserId { get; private set; }

        [DataMember]
        public List<LinePoint> Points { get; private set; }

        public static LinePacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // The count is read as an argument before ReadList runs, because arguments
                // evaluate left to right.
                return new LinePacket(packetId, reader.ReadInt32(), LinePoint.ReadList(reader, reader.ReadUInt16()));
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(UserId);
            // The cast keeps only the low 16 bits, so Points must hold at most 65535 entries for
            // the count to match what WriteList writes.
            writer.Write((ushort)Points.Count);
            LinePoint.WriteList(writer, Points);
        }
    }
}
