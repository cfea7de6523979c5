using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Garvelin.Common;
using Garvelin.IO.Serialisation;
using System.Globalization;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
	/// <summary>
	/// Subscription.
	/// </summary>
	[XmlRoot ("subscription")]
	public class Subscription
	{
		private int _typeId;
		private string _typeStr;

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
		/// Gets or sets the expiry.
		/// </summary>
		/// <value>The expiry.</value>
		[XmlAttribute ("expiry")]
		public string ExpiryStr { 
			get; set; 
		}

		/// <summary>
		/// Gets the expiry date as a DateTime object.
		/// </summary>
		/// <value>The expiry.</value>
		[XmlIgnore]
		public DateTime Expiry {
			get {
				// Parsed on every read. A null or non "yyyy/MM/dd" string throws. AssumeUniversal
				// then converts to local time, so Kind is Local.
				return DateTime.ParseExact (ExpiryStr, "yyyy/MM/dd", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
			}
		}

		/// <summary>
		/// Gets or sets the valid.
		/// </summary>
		/// <value>The valid.</value>
		[XmlAttribute ("valid")]
		public bool Valid {
			get; set; 
		}

		/// <summary>
		/// Gets or sets the feeds.
		/// </summary>
		/// <value>The feeds.</value>
		[XmlArray ("feeds")]
		[XmlArrayItem ("feed")]
		public List<Feed> Feeds { 
			get; set; 
		}

		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		/// <value>The image.</value>
		[XmlAttribute ("image")]
		public string Image { 
			get; set; 
		}

		/// <summary>
		/// Gets or sets the type string.
		/// </summary>
		/// <value>The type string.</value>
		[XmlAttribute ("type")]
		public string TypeStr {
			get {
				return this._typeStr;
			}
			set {
				_typeStr = value;
				// A non-numeric type string sets the id to 0. If the type and typeid attributes
				// are both present, whichever is deserialised last decides the id.
				int.TryParse( value, out _typeId );
			}
		}

		/// <summary>
		/// Gets or sets the type identifier.
		/// </summary>
		/// <value>The type identifier.</value>
		[XmlAttribute("typeid")]
		public int TypeId {
			get {
				return this._typeId;
			}
			set {
				_typeId = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="SubscriptionType"/> of the Subscription.
		/// </summary>
		/// <value>The type of the subscription.</value>
		[XmlIgnore]
		public SubscriptionType Type 
		{
			get 
			{
				// An id with no matching enum member is cast through unchanged.
				return (SubscriptionType)_typeId;
			}
		}

		/// <summary>
		/// Gets or sets the country.
		/// </summary>
		/// <value>The country.</value>
		[XmlAttribute( "country" )]
		public string Country { get; set; }

		/// <summary>
		/// Gets or sets the country image URL.
		/// </summary>
		/// <value>The country image URL.</value>
		[XmlAttribute( "countryimage" )]
		public string CountryImageUrl { get; set; }

		/// <summary>
		/// Gets or sets the App Store product Id.
		/// </summary>
		/// <value>The app store product id.</value>
		[XmlAttribute( "appstoreid" )]
		public string AppStoreProductId { get; set; }

		/// <summary>
		/// Is the Subscription Visible on Aware
		/// </summary>
		/// <value><c>true</c> if visible on aware; otherwise, <c>false</c>.</value>
		[XmlAttribute ("visibleonaware")]
		public bool VisibleOnAware { get; set; }

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			return string.Format ("[Subscription: Id={0}, Name={1}, Expiry={2}, Valid={3}, Feeds={4}]", Id, Name, Expiry, Valid, Feeds);
		}

		/// <summary>
		/// Calculates the size of the total subscription.
		/// </summary>
		/// <returns>The total size.</returns>
		public ulong CalculateTotalSizeInBytes() 
		{
			// Summed as a signed long and then cast, so a negative total wraps to a very large
			// ulong.
			long totalSize = 0L;

			foreach (Feed feed in Feeds) {
				totalSize += feed.Size;
			}

			return (ulong)totalSize;
		}

		/// <summary>
		/// Gets the regions covered by the subscription. ie. each feed may cover an area of a country. A subscription can
		/// have 'coverage' across several geographic areas and this property gathers those areas into a list.
		/// </summary>
		/// <returns>IList of <see cref="FeedRegion"/>.</returns>
		public IList<FeedRegion> GetRegions() 
		{
			List<FeedRegion> regions = new List<FeedRegion>();

			foreach ( Feed item in this.Feeds ) 
			{
				// Keeps only feeds with all four bounds non-zero and strictly inside ±180
				// longitude. A feed lying on the equator or prime meridian, or missing bounds, is
				// excluded.
				if (item.LeftLongitude > -180d && item.RightLongitude < 180d && 
					item.TopLatitude != 0d && item.BottomLatitude != 0d &&
					item.LeftLongitude != 0d && item.RightLongitude != 0d) {
					regions.Add( item.Region );
				}
			}

			return regions;
		}

		/// <summary>
		/// Is the subscription a demo subscription?
		/// </summary>
		/// <value><c>true</c> if this instance is demo; otherwise, <c>false</c>.</value>
		[XmlAttribute( "demo" )]
		public bool IsDemo { get; set; }

		/// <summary>
		/// Extra property: Status. TC-160.
		/// </summary>
		[XmlIgnore]
		public SubscriptionStatus Status { get; set; }
	}
}
