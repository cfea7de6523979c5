/*
 * Carries the sender, recipient and set ids of an invite and whether it was accepted: three 4-byte
 * ints then one byte, 13 bytes after the packet id.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// The outcome of a group invite, sent to the inviting user.
    /// </summary>
    [DataContract]
    public class GroupInvitePacket : Packet
    {
        public GroupInvitePacket(long packetId, int senderId, int recipientId, int setId, bool accepted) : base(PacketType.GroupInvite, packetId)
        {
            SenderId = senderId;
            RecipientId = recipientId;
            SetId = setId;
            Accepted = accepted;
        }

        [DataMember]
        public int SenderId { get; private set; }

        [DataMember]
        public int RecipientId { get; private set; }

        [DataMember]
        public int SetId { get; private set; }

        [DataMember]
        public bool Accepted { get; private set; }

        public static GroupInvitePacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // ReadBoolean takes one byte and treats any non-zero value as true, matching the
                // single byte BinaryWriter writes for a bool.
                return new GroupInvitePacket(packetId, reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadBoolean());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            // The write order here is the read order in FromBytes, so changing one needs the same
            // change in the other.
            writer.Write(SenderId);
            writer.Write(RecipientId);
            writer.Write(SetId);
            writer.Write(Accepted);
        }
    }
}
