using System.Collections.Generic;
using System.Xml.Serialization;
using Garvelin.Common;
using Garvelin.IO.Serialisation;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
	/// <summary>
	/// Anonymous feeds.
	/// </summary>
	[XmlRoot ("root")]
	public class AnonymousFeeds
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Garvelin.ThunderCloud.Client.SubscriptionInfo.AnonymousFeeds"/> class.
		/// </summary>
		public AnonymousFeeds ()
		{
		}

		/// <summary>
		/// Gets or sets the feeds.
		/// </summary>
		/// <value>The feeds.</value>
		[XmlArray("feeds")]
		[XmlArrayItem("feed")]
		public List<Feed> Feeds {
			// Stays null when the XML has no feeds element, so callers must check before
			// iterating.
			get;
			set;
		}

	}
}
