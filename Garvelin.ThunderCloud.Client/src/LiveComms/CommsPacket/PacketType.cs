namespace Garvelin.ThunderCloud.LiveComms.CommsPacket
{
    /// <summary>
    /// The first byte of every message on the live links.
    /// </summary>
    public enum PacketType : byte
    {
        Ack = 1,
        Command = 2,
        LOCATION = 3,
        G4S_LOCATION = 4,
        GARVELIN_TRACKER_LOCATION = 5,
        SIERRA3G = 6,
        LOCATION2 = 7,
        Playback = 8,
        KeepAlive = 9,
        Authenticate = 10,
        Line = 11,
        Line2 = 12,
        Delete = 13,
        Text = 14,
        PrivateChat = 15,
        Route = 16,
        GroupInvite = 17,
        Notification = 18,
    }
}
