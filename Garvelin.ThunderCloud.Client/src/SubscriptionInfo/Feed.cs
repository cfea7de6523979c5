using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using Garvelin.Common;
using Garvelin.IO.Serialisation;
using System.Globalization;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
	/// <summary>
	/// Subscription feed.
	/// </summary>
	[XmlRoot ("feed")]
	public class Feed : IEquatable<Feed>
	{
		/// <summary>
		/// Same date format as Subscription.ExpiryStr.
		/// </summary>
		private const string DATE_FORMAT = "yyyy/MM/dd";

		/// <summary>
		/// Initializes a new instance of the <see cref="Garvelin.ThunderCloud.Client.SubscriptionInfo.Feed"/> class.
		/// </summary>
		public Feed() { }

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[XmlAttribute ("id")]
		public int Id { 
			get; set; 
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[XmlAttribute ("name")]
		public string Name { 
			get; set; 
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		[XmlAttribute ("description")]
		public string Description { 
			get; set; 
		}

		/// <summary>
		/// Gets or sets the type identifier.
		/// </summary>
		/// <value>The type identifier.</value>
		[XmlAttribute ("type")]
		public int TypeId { 
			get; set; 
		}

		/// <summary>
		/// Gets the type of the feed based on <see cref="TypeId"/> returns a member of the <see cref="FeedType"/> enum.
		/// </summary>
		/// <value>The type.</value>
		[XmlIgnore]
		public FeedType Type {
			get {
				return (FeedType)TypeId;
			}
		}

		/// <summary>
		/// Gets or sets the file.
		/// </summary>
		/// <value>The file.</value>
		[XmlAttribute ("file")]
		public string File { 
			get; set; 
		}

		/// <summary>
		/// Gets or sets the updated string in the format yyyy/MM/dd
		/// </summary>
		/// <value>The updated string.</value>
		[XmlAttribute ("updated")]
		public string UpdatedString { 
			get {
				return this.Updated.ToString (DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
			}
			set { 
				try {
					// A bad value is logged and Updated keeps its previous value, default
					// MinValue. A null value throws ArgumentNullException, which this catch does
					// not handle.
					Updated = DateTime.ParseExact (value, DATE_FORMAT, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
				} catch (FormatException e) {
					Logging.Instance.LogError("Feed.UpdatedString Invalid date format: " + value, e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the updated date.
		/// </summary>
		/// <value>The updated.</value>
		[XmlIgnore]
		public DateTime Updated {
			get; set; 
		}

		/// <summary>
		/// Gets or sets the expiry string in the format yyyy/MM/dd
		/// </summary>
		/// <value>The expiry.</value>
		[XmlAttribute ("expiry")]
		public string ExpiryString {
			get {
				return this.Expiry.ToString (DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
			}
			set { 
				try {
					// As with UpdatedString, a malformed expiry is logged and ignored rather than
					// stopping deserialisation.
					Expiry = DateTime.ParseExact (value, DATE_FORMAT, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
				} catch (FormatException e) {
					Logging.Instance.LogError("Feed.ExpiryString Invalid date format: " + value, e);
				}				
			}
		}

		/// <summary>
		/// Gets or sets the expiry date.
		/// </summary>
		/// <value>The expiry.</value>
		[XmlIgnore]
		public DateTime Expiry {
			get;
			set; 
		}

		/// <summary>
		/// Gets or sets the size of the feed in bytes.
		/// </summary>
		/// <value>The size.</value>
		[XmlAttribute ("size")]
		public long Size {
			get; set; 
		}

		/// <summary>
		/// Gets or sets the md5 checksum of the feed.
		/// </summary>
		/// <value>The md5.</value>
		[XmlAttribute ("md5")]
		public string Md5 {
			get; set; 
		}

		/// <summary>
		/// Gets or sets the feed manifest.
		/// </summary>
		/// <value>The manifest.</value>
		[XmlElement("manifest")]
		public FeedManifest Manifest {
			get; set;
		}

		[XmlAttribute("leftlongitude")]
		public Double LeftLongitude { get; set; }
		[XmlAttribute("rightlongitude")]
		public Double RightLongitude { get; set; }
		[XmlAttribute("toplatitude")]
		public Double TopLatitude { get; set; }
		[XmlAttribute("bottomlatitude")]
		public Double BottomLatitude { get; set; }

		/// <summary>
		/// Builds a new value each time from the four bounds, in the order left, right, top,
		/// bottom.
		/// </summary>
		[XmlIgnore]
		public FeedRegion Region
		{
			get { return new FeedRegion ( LeftLongitude, RightLongitude, TopLatitude, BottomLatitude ); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="Garvelin.ThunderCloud.Client.SubscriptionInfo.Feed"/> is installed.
		/// </summary>
		/// <value><c>true</c> if installed; otherwise, <c>false</c>.</value>
		[XmlIgnore]
		public bool Installed {
			get;
			set;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			return string.Format ("[Feed: Id={0}, Type={5}, Name={1}, File={2}, Updated={3}, Expiry={4}]", Id, Name, File, Updated, Expiry, Type);
		}

		/// <summary>
		/// Gets or sets the subscription.
		/// </summary>
		/// <value>The subscription.</value>
		[XmlIgnore]
		public Subscription Subscription {
			get;
			// Set by UserSubscriptions.Subscriptions after load. It stays null for feeds created
			// or deserialised elsewhere.
			internal set;
		}

		/// <summary>
		/// Equality Support <see cref="Feed"/>.
		/// </summary>
		/// <returns><c>true</c>, if equal <see cref="Feed"/> otherwise, <c>false</c>.</returns>
		/// <param name="feed"><see cref="Feed"/>.</param>
		public bool Equals(Feed feed) 
		{
			// Identity is the Id alone. Equals(object) is not overridden, so the object overload
			// still uses reference equality.
			if (feed == null) 
			{
				return false;
			}

			return feed.Id == Id;
		}

		/// <summary>
		/// The hash of the feed, based off its Id.
		/// </summary>
		/// <returns>The Feed&#39;s hash.</returns>
		public override int GetHashCode ()
		{
			// Kept consistent with Equals so that Except and hash sets treat feeds with the same
			// Id as one.
			return Id;
		}
	}

	public struct FeedRegion 
	{
		internal FeedRegion(Double leftLongitude, Double rightLongitude, Double topLatitude, Double bottomLatitude) 
		{
			// Clears the struct first so that the auto-property backing fields are assigned before
			// the setters run.
			this = new FeedRegion ();

			LeftLongitude = leftLongitude;
			RightLongitude = rightLongitude;
			TopLatitude = topLatitude;
			BottomLatitude = bottomLatitude;
		}

		public Double LeftLongitude { get; private set; }
		public Double RightLongitude { get; private set; }
		public Double TopLatitude { get; private set; }
		public Double BottomLatitude { get; private set; }
	}

	/// <summary>
	/// Lists the files in a feed. Files is null when the files element is absent.
	/// </summary>
	[XmlRoot("manifest")]
	public class FeedManifest 
	{
		[XmlArray ("files")]
		[XmlArrayItem ("file")]
		public List<ManifestFile> Files { 
			get; set; 
		}

		[XmlAttribute ("error")]
		public string Error {
			get; set; 
		}
	}

	public class ManifestFile 
	{
		[XmlAttribute( "md5" )]
		public string Md5 { 
			get; set; 
		}


		[XmlIgnore]
		public DateTime Timestamp {
			get; set;
		}

		[XmlAttribute("Timestamp")]
		public string TimestampString {
			get {
				// Written and read in the invariant culture, so any device reads the same date.
				return Timestamp.ToString(CultureInfo.InvariantCulture);
			}
			set {
				try {
					// On a parse failure Timestamp keeps its previous value.
					Timestamp = DateTime.Parse (value, CultureInfo.InvariantCulture);
				} catch (FormatException e) {
					Logging.Instance.LogError("ManifestFile.TimestampString Invalid date format: " + value, e);
				}
			}
		}

		/// <summary>
		/// The file name is the element's text content, not an attribute.
		/// </summary>
		[XmlText]
		public string File { 
			get; set; 
		}
	}
}
