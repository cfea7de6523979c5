/*
 * Carries a user's position in the older layout: user id, latitude, longitude, a signed 16-bit
 * altitude, heading, speed in metres per second and a colour byte, 23 bytes after the packet id.
 * LocationPacket2 differs by an unsigned altitude and a trailing flags byte.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A peer's position in the first location format.
    /// </summary>
    [DataContract]
    public class LocationPacket : Packet
    {
        public LocationPacket(long packetId, int userId, float latitude, float longitude, short altitude, float heading, float speedMetresPerSecond, byte colour) : base(PacketType.LOCATION, packetId)
        {
            UserId = userId;
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Heading = heading;
            SpeedMetresPerSecond = speedMetresPerSecond;
            Colour = colour;
        }

        [DataMember]
        public int UserId { get; private set; }

        [DataMember]
        public float Latitude { get; private set; }

        [DataMember]
        public float Longitude { get; private set; }

        /// <summary>
        /// Altitude is a short, so only whole values from -32768 to 32767 fit.
        /// </summary>
        [DataMember]
        public short Altitude { get; private set; }

        [DataMember]
        public float Heading { get; private set; }

        [DataMember]
        public float SpeedMetresPerSecond { get; private set; }

        [DataMember]
        public byte Colour { get; private set; }

        public static LocationPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // Reads run left to right in WriteFields' order; the short takes 2 bytes, so 4 + 4
                // + 4 + 2 + 4 + 4 + 1 gives the 23 bytes.
                return new LocationPacket(packetId, reader.ReadInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadInt16(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadByte());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(UserId);
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Altitude);
            writer.Write(Heading);
            writer.Write(SpeedMetresPerSecond);
            writer.Write(Colour);
        }
    }
}
