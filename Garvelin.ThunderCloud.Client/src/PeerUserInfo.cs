/*
 * User record read from attributes of a user element: numeric id, login name, alias, first and
 * family names, and icon, plus an error attribute.
 */
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
	// returned by android version
	[XmlRoot("user")]
    public class PeerUserInfo
    {
        [XmlAttribute("error")]
        public string Error { get; set; }

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Username { get; set; }

        [XmlAttribute("alias")]
        public string Alias { get; set; }
 
        [XmlAttribute("firstnames")]
        public string FirstName { get; set; }

        [XmlAttribute("familyname")]
        public string FamilyName { get; set; }

		[XmlAttribute("icon")]
		public string Icon { get; set; }
    }
}
