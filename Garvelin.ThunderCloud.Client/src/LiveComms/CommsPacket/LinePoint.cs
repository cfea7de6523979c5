/*
 * Holds one latitude and longitude pair and reads or writes runs of them as two 4-byte floats
 * each, with no count of its own; callers handle the count.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    [DataContract]
    public class LinePoint
    {
        public LinePoint(float latitude, float longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        [DataMember]
        public float Latitude { get; private set; }

        [DataMember]
        public float Longitude { get; private set; }

        internal static List<LinePoint> ReadList(BinaryReader reader, int count)
        {
            // Capacity is set from count up front; the callers pass a ushort, so it is never
            // negative.
            var points = new List<LinePoint>(count);
            for (int i = 0; i < count; i++)
            {
                points.Add(new LinePoint(reader.ReadSingle(), reader.ReadSingle()));
            }
            return points;
        }

        /// <summary>
        /// Writes nothing for an empty list, and the count must already be on the wire.
        /// </summary>
        internal static void WriteList(BinaryWriter writer, List<LinePoint> points)
        {
            foreach (var point in points)
            {
                writer.Write(point.Latitude);
                writer.Write(point.Longitude);
            }
        }
    }
}
