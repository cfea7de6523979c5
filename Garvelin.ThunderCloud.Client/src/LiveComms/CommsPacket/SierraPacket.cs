/*
 * Carries a tracker's position: id, a device id string, then latitude, longitude, altitude,
 * heading and speed as five 4-byte floats, in one order for both reading and writing.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A Sierra 3G tracker's position; DevId ends with the IMEI.
    /// </summary>
    [DataContract]
    public class SierraPacket : Packet
    {
        public SierraPacket(long packetId, int id, string devId, float latitude, float longitude, float altitude, float heading, float speed) : base(PacketType.SIERRA3G, packetId)
        {
            Id = id;
            DevId = devId;
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Heading = heading;
            Speed = speed;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string DevId { get; private set; }

        [DataMember]
        public float Latitude { get; private set; }

        [DataMember]
        public float Longitude { get; private set; }

        /// <summary>
        /// Unlike the user location packets, altitude here is a float, so fractional and negative
        /// heights both fit.
        /// </summary>
        [DataMember]
        public float Altitude { get; private set; }

        [DataMember]
        public float Heading { get; private set; }

        [DataMember]
        public float Speed { get; private set; }

        public static SierraPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // Left-to-right argument evaluation reads the id, the string and then the five
                // floats, 20 bytes, in WriteFields' order.
                return new SierraPacket(packetId, reader.ReadInt32(), reader.ReadString(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(Id);
            // BinaryWriter throws on a null string, so a null device id is sent as empty.
            writer.Write(DevId ?? "");
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Altitude);
            writer.Write(Heading);
            writer.Write(Speed);
        }
    }
}
