using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
	/// <summary>
	/// Parent group.
	/// </summary>
	public class ParentGroup
	{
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
		/// Gets or sets the parent group.
		/// </summary>
		/// <value>The parent.</value>
		[XmlElement("parent")]
		public ParentGroup Parent { get; set; }
	}
}
