/*
 * One group entry read from XML attributes: a 16-bit id and parent id, a name, and byte-sized
 * force type and colour codes.
 */
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    public class TcOrbatGroup
    {
		[XmlAttribute("id")]
		public ushort Id { get; set; }

		[XmlAttribute("groupname")]
		public string GroupName { get; set; }

		[XmlAttribute("forcetype")]
		public byte ForceType { get; set; }

		[XmlAttribute("colour")]
		public byte Colour { get; set; }

		[XmlAttribute("parentid")]
		public ushort ParentId { get; set; }
	}
}
