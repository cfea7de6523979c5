/*
 * Carries a tracker's position: id, IMEI as a length-prefixed string, then latitude, longitude,
 * heading and speed as 4-byte floats, written and read back in that order.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A Garvelin tracker's position.
    /// </summary>
    [DataContract]
    public class SelneVelerLocationPacket : Packet
    {
        public SelneVelerLocationPacket(long packetId, int id, string imei, float latitude, float longitude, float heading, float speed) : base(PacketType.GARVELIN_TRACKER_LOCATION, packetId)
        {
            Id = id;
            IMEI = imei;
            Latitude = latitude;
            Longitude = longitude;
            Heading = heading;
            Speed = speed;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string IMEI { get; private set; }

        [DataMember]
        public float Latitude { get; private set; }

        [DataMember]
        public float Longitude { get; private set; }

        [DataMember]
        public float Heading { get; private set; }

        [DataMember]
        public float Speed { get; private set; }

        public static SelneVelerLocationPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // Arguments evaluate left to right, so the string is read before the four floats,
                // as WriteFields writes them; the body is 4 bytes, then the string, then 16 bytes.
                return new SelneVelerLocationPacket(packetId, reader.ReadInt32(), reader.ReadString(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(Id);
            // A null IMEI goes out as empty because BinaryWriter throws on null strings, so it
            // comes back as empty, not null.
            writer.Write(IMEI ?? "");
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Heading);
            writer.Write(Speed);
        }
    }
}
