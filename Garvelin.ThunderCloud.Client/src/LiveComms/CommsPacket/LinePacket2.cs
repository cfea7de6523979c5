/*
 * Carries a styled annotation: style values, a bounding box in latitude and longitude, a point
 * list and line decorations. FromBytes and WriteFields share one field order with the points in
 * the middle, so the trailing fields can only be found after every point is read. The body after
 * the packet id is 35 fixed bytes, 8 per point, then 6 more; a 3-point annotation takes 35 + 24 +
 * 6 = 65 bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A whiteboard annotation: its style, the bounds it covers and its points.
    /// </summary>
    [DataContract]
    public class LinePacket2 : Packet
    {
        /// <summary>
        /// PointCount is stored apart from Points and is what gets written as the count, so callers
        /// must pass Points.Count or the bytes will not parse back.
        /// </summary>
        public LinePacket2(long packetId, int userId, byte brush, uint colourRgba, uint fillColourRgba, float zoomScale, float topLatitude, float bottomLatitude,
            float leftLongitude, float rightLongitude, ushort pointCount, List<LinePoint> points, ushort lineThickness, bool arrowAtStart, bool arrowAtEnd, bool isDashed, byte hatchStyle)
            : base(PacketType.Line2, packetId)
        {
            UserId = userId;
            Brush = brush;
            ColourRgba = colourRgba;
            FillColourRgba = fillColourRgba;
            ZoomScale = zoomScale;
            TopLatitude = topLatitude;
            BottomLatitude = bottomLatitude;
            LeftLongitude = leftLongitude;
            RightLongitude = rightLongitude;
            PointCount = pointCount;
            Points = points;
            LineThickness = lineThickness;
            ArrowAtStart = arrowAtStart;
            ArrowAtEnd = arrowAtEnd;
            IsDashed = isDashed;
            HatchStyle = hatchStyle;
        }

        [DataMember] public int UserId { get; private set; }
        [DataMember] public byte Brush { get; private set; }
        /// <summary>
        /// The colours are whole 32-bit values written as they are; FromBytes does not split them
        /// into channels.
        /// </summary>
        [DataMember] public uint ColourRgba { get; private set; }
        [DataMember] public uint FillColourRgba { get; private set; }
        [DataMember] public float ZoomScale { get; private set; }
        [DataMember] public float TopLatitude { get; private set; }
        [DataMember] public float BottomLatitude { get; private set; }
        [DataMember] public float LeftLongitude { get; private set; }
        [DataMember] public float RightLongitude { get; private set; }
        [DataMember] public ushort PointCount { get; private set; }
        [DataMember] public List<LinePoint> Points { get; private set; }
        [DataMember] public ushort LineThickness { get; private set; }
        [DataMember] public bool ArrowAtStart { get; private set; }
        [DataMember] public bool ArrowAtEnd { get; private set; }
        [DataMember] public bool IsDashed { get; private set; }
        [DataMember] public byte HatchStyle { get; private set; }

        public static LinePacket2 FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                int userId = reader.ReadInt32();
                byte brush = reader.ReadByte();
                uint colour = reader.ReadUInt32();
                uint fillColour = reader.ReadUInt32();
                float zoomScale = reader.ReadSingle();
                // The four bounds are read top, bottom, left, right, the same order WriteFields
                // writes them.
                float top = reader.ReadSingle(), bottom = reader.ReadSingle(), left = reader.ReadSingle(), right = reader.ReadSingle();
                ushort pointCount = reader.ReadUInt16();
                // Points are read before the trailing fields because they sit between the count
                // and the thickness on the wire.
                var points = LinePoint.ReadList(reader, pointCount);
                // The final reads run left to right after the points: a 2-byte thickness, three
                // one-byte flags and the hatch byte.
                return new LinePacket2(packetId, userId, brush, colour, fillColour, zoomScale, top, bottom, left, right, pointCount, points,
                    reader.ReadUInt16(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadByte());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(UserId);
            writer.Write(Brush);
            writer.Write(ColourRgba);
            writer.Write(FillColourRgba);
            writer.Write(ZoomScale);
            writer.Write(TopLatitude);
            writer.Write(BottomLatitude);
            writer.Write(LeftLongitude);
            writer.Write(RightLongitude);
            // Writes the stored PointCount rather than Points.Count, while WriteList writes every
            // point, so a mismatch shifts every field that follows.
            writer.Write(PointCount);
            LinePoint.WriteList(writer, Points);
            writer.Write(LineThickness);
            writer.Write(ArrowAtStart);
            writer.Write(ArrowAtEnd);
            writer.Write(IsDashed);
            writer.Write(HatchStyle);
        }
    }
}
