using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
	/// <summary>
	/// Maps the id and username elements of a user record.
	/// </summary>
	public class User
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[XmlElement("id")]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the name of the user.
		/// </summary>
		/// <value>The name of the user.</value>
		[XmlElement("username")]
		public string UserName { get; set; }
	}
}
