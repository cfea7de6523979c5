/*
 * Carries one Command with an int on the live link: after the packet id, FromBytes reads a command
 * byte and then a 4-byte int, the order WriteFields writes them.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// A command on the link; for GroupChanged the UserId carries the new group id.
    /// </summary>
    [DataContract]
    public class CommandPacket : Packet
    {
        public CommandPacket(long packetId, Command command, int userId) : base(PacketType.Command, packetId)
        {
            Command = command;
            UserId = userId;
        }

        [DataMember]
        public Command Command { get; private set; }

        [DataMember]
        public int UserId { get; private set; }

        public static CommandPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // C# evaluates arguments left to right, so the byte is read before the int, which
                // keeps this in step with WriteFields.
                return new CommandPacket(packetId, (Command)reader.ReadByte(), reader.ReadInt32());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write((byte)Command);
            writer.Write(UserId);
        }
    }
}
