using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using Garvelin.Common;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
    /// <summary>
    /// Subscription tiers. Negative values are special server markers rather than real tiers, and
    /// the positive numbers have gaps, so compare by name or exact value and never treat them as
    /// consecutive.
    /// </summary>
    public enum SubscriptionType
    {
        /// <summary>
        /// This is a special number to signify that the server hasn't released it.
        /// </summary>
        NotReleased = -2,
        /// <summary>
        /// This is a special internal number to say the server will auto include it.
        /// </summary>
        AutoApplied = -1,

        /// <summary>
        /// Anything else.
        /// </summary>
        EverythingElse = 0,

        /// <summary>
        /// Aware
        /// </summary>
        Aware = 30,

        /// <summary>
        /// Flight Guides
        /// </summary>
        FlightGuides = 90,

        /// <summary>
        /// Chart Packs
        /// </summary>
        ChartPacks = 100,

        /// <summary>
        /// Free or Demo
        /// </summary>
        FreeOrDemo = 150,

        /// <summary>
        /// Auto required.
        /// </summary>
        Required = 180,

        /// <summary>
        /// World Packs
        /// </summary>
        VectorWorldPacks = 190,

        /// <summary>
        /// Garvelin Navigation Packs
        /// </summary>
        GarvelinNavigationPacks = 200
    }
}
