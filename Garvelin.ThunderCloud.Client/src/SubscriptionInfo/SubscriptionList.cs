using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Garvelin.Common;
using Garvelin.IO.Serialisation;

namespace Garvelin.ThunderCloud.Client.SubscriptionInfo
{
	/// <summary>
	/// Subscription list.
	/// </summary>
	public class SubscriptionList
	{
		/// <summary>
		/// Gets or sets the state of the navigation.
		/// </summary>
		/// <value>The state of the navigation.</value>
		[XmlAttribute("navigationstatus")]
		public string NavigationStatusId {
			get
			{
				// Reports the current status even when IsNavigationStatusSet is false; the default
				// is (NavigationStatus)0.
				return ((int)this.NavigationStatus).ToString();
			}
			set
			{
				int returnValue;
				bool success = int.TryParse(value, out returnValue); 
				// Only 0, 1 and 2 are accepted. Anything else, including null or non-numeric text,
				// leaves the previous status and clears the flag.
				if (success && (returnValue == 0 || returnValue == 1 || returnValue == 2))
				{
					this.NavigationStatus = (NavigationStatus)returnValue;
					this.IsNavigationStatusSet = true;
				}
				else
				{
					this.IsNavigationStatusSet = false;
				}
			}
		}

		/// <summary>
		/// Gets the state of the navigation.
		/// </summary>
		/// <value>The state of the navigation.</value>
		[XmlIgnore]
		public NavigationStatus NavigationStatus { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="Garvelin.ThunderCloud.Client.SubscriptionInfo.SubscriptionList"/> is a navigation list status set
		/// </summary>
		/// <value><c>true</c> if is a navigation list status set; otherwise, <c>false</c>.</value>
		[XmlIgnore]
		public bool IsNavigationStatusSet { get; private set; }

		/// <summary>
		/// Gets or sets the items.
		/// </summary>
		/// <value>The items.</value>
		[XmlElement ("subscription")]
		public List<Subscription> Items { 
			get; set; 
		}
	}
}
