/*
 * Carries one 4-byte int, the item limit, after the packet id; FromBytes and WriteFields handle
 * only that field.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// Asks the whiteboard service to replay the group's stored items, at most MaxItems.
    /// </summary>
    [DataContract]
    public class PlaybackPacket : Packet
    {
        public PlaybackPacket(long packetId, int maxItems) : base(PacketType.Playback, packetId)
        {
            MaxItems = maxItems;
        }

        [DataMember]
        public int MaxItems { get; private set; }

        public static PlaybackPacket FromBytes(byte[] data)
        {
            using (var reader = Open(data, out long packetId))
            {
                // The limit is taken as sent; zero or negative values pass through unchanged.
                return new PlaybackPacket(packetId, reader.ReadInt32());
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(MaxItems);
        }
    }
}
