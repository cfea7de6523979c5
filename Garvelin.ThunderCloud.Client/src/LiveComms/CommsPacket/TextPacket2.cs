/*
 * Carries a private message: sender id, recipient id and a length-prefixed text, written and read
 * in that order.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A private text message to one user.
    /// </summary>
    [DataContract]
    public class TextPacket2 : Packet
    {
        public TextPacket2(long packetId, int userId, int recipientId, string text) : base(PacketType.PrivateChat, packetId)
        {
            UserId = userId;
            RecipientId = recipientId;
            Text = text;
        }

        [DataMember]
        public int UserId { get; private set; }

        [DataMember]
        public int RecipientId { get; private set; }

        [DataMember]
        public string Text { get; private set; }

        public static TextPacket2 FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // Arguments evaluate left to right, so the sender id is read before the recipient
                // id; swapping them in only one method swaps the two users without any error.
                return new TextPacket2(packetId, reader.ReadInt32(), reader.ReadInt32(), reader.ReadString());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(UserId);
            writer.Write(RecipientId);
            // Null text goes out as empty, since BinaryWriter rejects null strings.
            writer.Write(Text ?? "");
        }
    }
}
