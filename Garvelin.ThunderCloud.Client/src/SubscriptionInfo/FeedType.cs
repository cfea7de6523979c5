using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Timers;

using Garvelin.Common;
using Garvelin.SettingsManager;
using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
	/// <summary>
	/// Category of downloadable content. Values are fixed numbers, not positions; 4 is not used, so
	/// a numeric value must not be taken as an index.
	/// </summary>
	public enum FeedType
	{
		/// <summary>
		/// Software Updates
		/// </summary>
		SoftwareUpdate = 0,
        /// <summary>
        /// Freedom
        /// </summary>
        Freedom = 1,
        /// <summary>
        /// Postcodes
        /// </summary>
        PostcodesSqlite = 2,
        /// <summary>
        /// Map Charts
        /// </summary>
        Chart = 3,

        /// <summary>
        /// Weather
        /// </summary>
        Weather = 5,

        /// <summary>
        /// Notams
        /// </summary>
        Notams = 6,

        /// <summary>
        /// Freedom Navigation Maps
        /// </summary>
        Navigation = 7,

        /// <summary>
        /// Freedom Terrain
        /// </summary>
        Terrain = 8,

        /// <summary>
        /// Postcodes
        /// </summary>
        Postcodes = 9,

        /// <summary>
        /// Custom Documents
        /// </summary>
        CustomDocument = 10,

        /// <summary>
        /// Uncategorised Files
        /// </summary>
        UncategorisedFiles = 11,

        /// <summary>
        /// Anyone
        /// </summary>
        Anonymous = 12,

        /// <summary>
        /// Vector Maps
        /// </summary>
        VectorFiles = 13,

        /// <summary>
        /// Map Overlays
        /// </summary>
        Overlays = 14,

        /// <summary>
        /// Garvelin Premium Subscription Documents
        /// </summary>
        SubscriptionDocuments = 15
    }
}
