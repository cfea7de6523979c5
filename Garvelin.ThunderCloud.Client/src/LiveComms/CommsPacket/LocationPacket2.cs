/*
 * Carries a user's position with status flags: user id, latitude, longitude, an unsigned 16-bit
 * altitude, heading, speed in metres per second, colour and flags, 24 bytes after the packet id.
 * It is one byte longer than LocationPacket and reads its altitude as unsigned.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A peer's position, with its status flags.
    /// </summary>
    [DataContract]
    public class LocationPacket2 : Packet
    {
        public LocationPacket2(long packetId, int userId, float latitude, float longitude, ushort altitude, float heading, float speedMetresPerSecond, byte colour, byte flags) : base(PacketType.LOCATION2, packetId)
        {
            UserId = userId;
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Heading = heading;
            SpeedMetresPerSecond = speedMetresPerSecond;
            Colour = colour;
            Flags = flags;
        }

        [DataMember]
        public int UserId { get; private set; }

        [DataMember]
        public float Latitude { get; private set; }

        [DataMember]
        public float Longitude { get; private set; }

        /// <summary>
        /// Altitude is a ushort: only whole values from 0 to 65535 fit, so a height below zero
        /// cannot be carried.
        /// </summary>
        [DataMember]
        public ushort Altitude { get; private set; }

        [DataMember]
        public float Heading { get; private set; }

        [DataMember]
        public float SpeedMetresPerSecond { get; private set; }

        [DataMember]
        public byte Colour { get; private set; }

        /// <summary>
        /// Flags is one raw byte, and this class gives its bits no meaning.
        /// </summary>
        [DataMember]
        public byte Flags { get; private set; }

        public static LocationPacket2 FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // Reads run left to right in WriteFields' order: 4 + 4 + 4 + 2 + 4 + 4 + 1 + 1
                // bytes gives the 24.
                return new LocationPacket2(packetId, reader.ReadInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadUInt16(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadByte(), reader.ReadByte());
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
            writer.Write(Flags);
        }
    }
}
