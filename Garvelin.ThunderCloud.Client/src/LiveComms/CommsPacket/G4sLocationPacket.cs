/*
 * Carries a tracker fix: id, name, position, heading, speed, fix type and Cep, written by
 * WriteFields and read back by FromBytes in that same order. The name is a length-prefixed
 * BinaryWriter string and the other fields are fixed-size, so the body after the packet id is 4
 * bytes, then the name, then 16 + 1 + 4 bytes.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A G4S tracker's position; FixType 1 is a GPS fix, others are cell fixes.
    /// </summary>
    [DataContract]
    public class G4sLocationPacket : Packet
    {
        public G4sLocationPacket(long packetId, int id, string name, float latitude, float longitude, float heading, float speed, byte fixType, int cep) : base(PacketType.G4S_LOCATION, packetId)
        {
            Id = id;
            Name = name;
            Latitude = latitude;
            Longitude = longitude;
            Heading = heading;
            Speed = speed;
            FixType = fixType;
            Cep = cep;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public float Latitude { get; private set; }

        [DataMember]
        public float Longitude { get; private set; }

        [DataMember]
        public float Heading { get; private set; }

        [DataMember]
        public float Speed { get; private set; }

        [DataMember]
        public byte FixType { get; private set; }

        [DataMember]
        public int Cep { get; private set; }

        public static G4sLocationPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // Arguments are evaluated left to right, so each read matches the field
                // WriteFields wrote at that position; reordering either side shifts every later
                // field.
                return new G4sLocationPacket(packetId, reader.ReadInt32(), reader.ReadString(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadByte(), reader.ReadInt32());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(Id);
            // BinaryWriter.Write(string) throws on null, so a null name goes out as empty and
            // comes back as an empty string, not null.
            writer.Write(Name ?? "");
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Heading);
            writer.Write(Speed);
            writer.Write(FixType);
            writer.Write(Cep);
        }
    }
}
