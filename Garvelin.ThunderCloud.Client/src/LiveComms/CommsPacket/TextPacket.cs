/*
 * Carries a group text message as the sender's 4-byte user id followed by a length-prefixed
 * string.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A text message to the sender's group.
    /// </summary>
    [DataContract]
    public class TextPacket : Packet
    {
        public TextPacket(long packetId, int userId, string text) : base(PacketType.Text, packetId)
        {
            UserId = userId;
            Text = text;
        }

        [DataMember]
        public int UserId { get; private set; }

        [DataMember]
        public string Text { get; private set; }

        public static TextPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                return new TextPacket(packetId, reader.ReadInt32(), reader.ReadString());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(UserId);
            // BinaryWriter.Write(string) throws on null, so null text is sent as empty and arrives
            // as an empty string; the receiver cannot tell an empty message from a null one.
            writer.Write(Text ?? "");
        }
    }
}
