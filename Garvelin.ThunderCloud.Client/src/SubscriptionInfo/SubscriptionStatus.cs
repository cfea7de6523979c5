using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using Garvelin.Common;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
    /// <summary>
    /// This represents the status of a subscription packet as it pertains to a device installing it.
    /// </summary>
    public enum SubscriptionStatus
    {
        /// <summary>
        /// Nothing has been installed yet.
        /// </summary>
        NotInstalled = 0,

        /// <summary>
        /// Everything in the packet has been installed.
        /// </summary>
        Installed = 1,

        /// <summary>
        /// Part of the packet has been installed. Normally because the packet was an older version and updated.
        /// </summary>
        Partial = 2,

        /// <summary>
        /// No data has been updated because it is out of date.
        /// </summary>
        OutOfDate = 3,

        /// <summary>
        /// This should never happen, it means we checked this packet for something that isn't available or does not apply.
        /// </summary>
        Unsupported = 4
    }
}
