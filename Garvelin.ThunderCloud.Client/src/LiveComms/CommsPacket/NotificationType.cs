/*
 * Kinds of NotificationPacket, stored as one byte on the wire.
 */
namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    public enum NotificationType : byte
    {
        AliasChanged = 1,
    }
}
