/*
 * Carries a user's notification as user id, a type byte, one int parameter and a length-prefixed
 * text, read back by FromBytes in WriteFields' order.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A notification to the sender's group.
    /// </summary>
    [DataContract]
    public class NotificationPacket : Packet
    {
        public NotificationPacket(long packetId, int userId, NotificationType notificationType, int param1, string text) : base(PacketType.Notification, packetId)
        {
            UserId = userId;
            NotificationType = notificationType;
            Param1 = param1;
            Text = text;
        }

        [DataMember]
        public int UserId { get; private set; }

        [DataMember]
        public NotificationType NotificationType { get; private set; }

        [DataMember]
        public int Param1 { get; private set; }

        [DataMember]
        public string Text { get; private set; }

        public static NotificationPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // The type byte is cast without a check, so values outside NotificationType still
                // produce a packet holding that raw value.
                return new NotificationPacket(packetId, reader.ReadInt32(), (NotificationType)reader.ReadByte(), reader.ReadInt32(), reader.ReadString());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(UserId);
            writer.Write((byte)NotificationType);
            writer.Write(Param1);
            // BinaryWriter rejects a null string, so null text is sent as empty and arrives as an
            // empty string.
            writer.Write(Text ?? "");
        }
    }
}
