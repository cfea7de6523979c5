/*
 * Navigation access level: none, trial or full, numbered 0 to 2.
 */
using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
    public enum NavigationStatus
    {
        None = 0,
        Trial = 1,
        Full = 2
    }
}
