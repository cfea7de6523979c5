/*
 * Byte-sized command codes for CommandPacket, which writes each as one byte and casts the byte
 * back unchecked, so unlisted values still parse.
 */
namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    public enum Command : byte
    {
        Ping = 1,
        Connect = 2,
        Disconnect = 3,
        ConnectionEstablished = 4,
        ClearData = 5,
        PEER_DISCONNECTED = 6,
        EXTERNAL_DELETED = 7,
        CONNECTION_REFUSED = 8,
        DeleteAllAnnotations = 9,
        DeleteAllGroupText = 10,
        DeleteAllPrivateText = 11,
        GroupChanged = 12,
        GroupInvite = 13,
    }
}
