using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
	/// <summary>
	/// User group.
	/// </summary>
	public class UserGroup
	{
		/// <summary>
		/// Gets or Sets a list of the child users of the group.
		/// </summary>
		/// <value>The users.</value>
		[XmlArray("users")]
		[XmlArrayItem("user")]
		public List<UserFile> Users { get; set; }

		/// <summary>
		/// Gets or sets the child groups.
		/// </summary>
		/// <value>The child groups.</value>
		[XmlArray("groups")]
		[XmlArrayItem("group")]
		public List<UserGroup> ChildGroups { get; set; }

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[XmlElement("id")]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[XmlElement("name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the colour data.
		/// </summary>
		/// <value>The colour data.</value>
		[XmlElement("colour")]
		public string ColourData { get; set; }

		/// <summary>
		/// Gets or sets the parent group (can be null if no parent).
		/// </summary>
		/// <value>The parent group, if any.</value>
		[XmlElement("parent")]
		public ParentGroup Parent { get; set; }
	}

	/// <summary>
	/// Serialised data structure representation of the XML API call.
	/// </summary>
	[XmlRoot("root")]
	public class UserGroupCollection
	{
		/// <summary>
		/// Gets or sets the root group.
		/// </summary>
		/// <value>The root group.</value>
		[XmlElement("group")]
		public UserGroup RootGroup { get; set; }
	}
	
}
