using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text;
using Garvelin.Common;
using Garvelin.IO.Serialisation;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
	/// <summary>
	/// User subscriptions.
	/// </summary>
	[XmlRoot ("root")]
	public class UserSubscriptions
	{
		/// <summary>
		/// Backing field, so the setter can link each feed to its subscription.
		/// </summary>
		private SubscriptionList _subscriptions;

		/// <summary>
		/// Initializes a new instance of the <see cref="Garvelin.ThunderCloud.Client.SubscriptionInfo.UserSubscriptions"/> class.
		/// </summary>
		public UserSubscriptions ()
		{

		}

		#region XmlAPI Serialisable

		/// <summary>
		/// Gets or sets the error.
		/// </summary>
		/// <value>The error.</value>
		[XmlElement("error")]
		public string Error { get; set; }

		/// <summary>
		/// Gets or sets the user id.
		/// </summary>
		/// <value>The user id.</value>
		[XmlAttribute ("userid")]
		public int UserId {
			get;
			set;
		}

		/// <summary>
		/// The username or BaSystemUser alias
		/// </summary>
		[XmlAttribute("alias")] 
		public string UserAlias { get; set; }

		[XmlAttribute("groupid")]
		public int GroupId { get; set; }

		[XmlAttribute("groupname")]
		public string GroupName { get; set; }


		[XmlAttribute("supergroupid")]
		public int SupergroupId { get; set; }

		[XmlAttribute("superuser")]
		public bool Superuser { get; set; }


		/// <summary>
		/// Gets or sets the subscriptions.
		/// </summary>
		/// <value>The subscriptions.</value>
		[XmlElement ("subscriptions")]
		public SubscriptionList Subscriptions {
			get {
				return _subscriptions;
			}
			// XmlSerializer assigns this once the element has been read, which is why the
			// back-links are set here. Assigning null, or a list whose Items or Feeds are null,
			// throws.
			set {
				_subscriptions = value;

				// Add parent reference to each feed for reference
				foreach ( Subscription sub in _subscriptions.Items ) 
				{
					foreach( Feed feed in sub.Feeds )
					{
						// Feed.Subscription has no XML mapping, so this is its only source after
						// loading.
						feed.Subscription = sub;
					}
				}
			}
		}

		#endregion
	
		/// <summary>
		/// Gets the feeds.
		/// </summary>
		/// <returns>The feeds.</returns>
		/// <param name="feedType">Feed type.</param>
		public List<Feed> GetFeeds( FeedType feedType )
		{
			List<Feed> feeds = new List<Feed>();

			foreach( Subscription sub in Subscriptions.Items )
			{
				foreach( Feed feed in sub.Feeds )
				{
					// A feed shared by several subscriptions is returned once, keeping the first
					// instance found.
					if ( feed.Type == feedType && !feeds.ContainsMatch( checkFeed => checkFeed.Id == feed.Id ) ) 
					{
						feeds.Add( feed );
					}
				}
			}

			return feeds;
		}

		/// <summary>
		/// Gets the files by feed type.
		/// </summary>
		/// <returns>The files by feed type.</returns>
		public IDictionary<FeedType, List<string>> GetFilesByFeedType() 
		{
			Dictionary<FeedType, List<string>> keys = new Dictionary<FeedType, List<string>>();

			foreach ( Subscription sub in Subscriptions.Items ) 
			{
				foreach ( Feed feed in sub.Feeds ) 
				{
					if ( !keys.ContainsKey( feed.Type ) ) 
					{
						// Every feed type that appears gets a key, even when none of its feeds has
						// a manifest.
						keys.Add( feed.Type, new List<string>() );
					}

					List<string> files = keys[ feed.Type ];

					if ( feed.Manifest != null )
					{
						foreach ( ManifestFile file in feed.Manifest.Files ) 
						{
							// File names are de-duplicated within each type with a linear search,
							// so the cost is quadratic in the number of files.
							if ( !files.Contains( file.File ) ) 
							{
								files.Add( file.File );
							}
						}
					}
				}
			}

			return keys;
		}

		/// <summary>
		/// Gets the chart feeds by family.
		/// </summary>
		/// <returns>The chart feeds by family.</returns>
		public IDictionary<string, IList<Feed>> GetChartFeedsByFamily() 
		{
			return GetFeeds( FeedType.Chart ).Group( chart => 
			{
				// Captures the text before the last hyphen that follows a word and a hyphen. For
				// example, "UK-South Coast-2" groups as "UK-South Coast". A name with no such
				// pattern becomes its own group.
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match( chart.Name, @"(\w+\-[\w\s]+)\-" );

				if (!match.Success) 
				{
					return chart.Name;
				}

				return match.Groups [ 1 ].Value;
			});
		}

		/// <summary>
		/// Gets the last expiry date out of the collection of Feeds with FeedType Navigation. 
		/// </summary>
		/// <returns>The last date.</returns>
		public DateTime GetLastNavigationExpiryDate() 
		{
			// Stays MinValue when there is no subscription with a navigation feed.
			DateTime lastDate = DateTime.MinValue;

			if (Subscriptions != null && Subscriptions.Items != null )
			{
				foreach (Subscription validSubscription in Subscriptions.Items)
				{
					foreach (Feed feed in validSubscription.Feeds)
					{
						if (feed.Type == FeedType.Navigation)
						{
							// Uses the subscription's expiry, not the feed's own. The break only
							// runs on a new maximum, which is enough because later feeds share the
							// same expiry.
							if (validSubscription.Expiry > lastDate)
							{
								lastDate = validSubscription.Expiry;
								break;
							}
						}
					}
				}
			}

			return lastDate;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			StringBuilder subscriptions = new StringBuilder();

			if (Subscriptions != null) {
				foreach (Subscription sub in Subscriptions.Items) {
					subscriptions.AppendLine( sub.ToString() );
				}
			}

			return string.Format ("[UserSubscriptions: UserId={0}, Subscriptions={1}, Error={2}]", UserId, subscriptions, Error);
		}

		/// <summary>
		/// Gets all feeds. ie. seeks and returns an aggregate list of every Feed found in the subscriptions. 
		/// </summary>
		/// <returns>the complete list of feeds</returns>
		public IList<Feed> GetAllFeeds()
		{
			List<Feed> allFeeds = new List<Feed>();

			// A missing subscription list yields an empty list rather than throwing.
			if( Subscriptions == null )
			{
				return allFeeds;
			}

			foreach( Subscription subscription in Subscriptions.Items )
			{
				foreach( Feed feed in subscription.Feeds )
				{
					// Feeds are de-duplicated by Id, matching Feed.Equals.
					if( allFeeds.FindIndex( (f) => { return f.Id == feed.Id; }) == -1 )
					{
						allFeeds.Add( feed );
					}
				}
			}

			return allFeeds;
		}

		/// <summary>
		/// Save the User Subscriptions to the given file path.
		/// </summary>
		/// <param name="path">The path to save the Subscriptions to.</param>
		public void Save(string path)
		{
			XmlSerialisationSupport.SerialiseToFile(this, path);
		}

		/// <summary>
		/// Create a User Subscription instance from the XML in the given file path.
		/// </summary>
		/// <param name="path">The path to load from.</param>
		/// <returns>An instance of UserSubscriptions.</returns>
		public static UserSubscriptions FromFile(string path)
		{
			return XmlSerialisationSupport.DeserialiseFromFile<UserSubscriptions>(path);
		}

		/// <summary>
		/// Determine what has changed between two subscriptionsets isn't as simple as `IsNew` and `DateUpdated` as a
		/// change to a subscription feed may be: a) an expiry, b) feed is added or removed. GetFeedsDifference will return 
		/// all the Subscription feeds in `cmp` that differs from `this`.
		/// </summary>
		/// <returns>The feeds difference.</returns>
		/// <param name="cmp">Cmp.</param>
		public IList<Feed> GetFeedsDifference(UserSubscriptions cmp)
		{
			IList<Feed> mine = GetAllFeeds();

			// Except relies on Feed equality and hashing, which both use Id only. Feeds whose Id
			// exists on both sides are excluded even when their expiry or manifest differ.
			// Duplicates from cmp are also collapsed.
			return cmp.GetAllFeeds().Except(mine).ToList();
		}

		/// <summary>
		/// Gets the individual subscriptions. Each subscription can cover multiple feeds covering several
		/// geographic regions to reflect 'coverage'.
		/// </summary>
		/// <returns>An indexed list of <see cref="Subscription"/>s.</returns>
		/// <param name="subType">The <see cref="SubscriptionType"/> to filter by.</param>
		public IList<Subscription> GetSubscriptions( SubscriptionType subType) 
		{ 
			// Throws if Subscriptions is null.
			return Subscriptions.Items.FindAll( delegate( Subscription item ) { return item.Type == subType; } );
		}

		public void RemoveExpiredSubscriptions() {
			if (Subscriptions != null) {
				List<Subscription> subscriptions = Subscriptions.Items;

				// Removing at index i shifts later items down, so i-- rechecks the same slot.
				for (int i = 0; i < subscriptions.Count; i++) {
					Subscription subscription = subscriptions [i];

					// Parses each subscription's expiry string, so a missing or malformed value
					// throws. Expiry is midnight UTC on the stated day, so a subscription is
					// dropped from the start of that day.
					if (DateTime.UtcNow > subscription.Expiry) {
						subscriptions.Remove (subscription);
						i--;
					}
				}
			}
		}

		public void RemoveDemoSubscriptions() {
			// Unlike RemoveExpiredSubscriptions, this has no null check on Subscriptions.
			List<Subscription> subscriptions = Subscriptions.Items;

			for (int i = 0; i < subscriptions.Count; i++) {
				Subscription subscription = subscriptions [i];

				if (subscription.IsDemo) {
					subscriptions.Remove (subscription);
					i--;
				}
			}
		}
	}
}
