/*
 * One player entry read from XML attributes: ids, force and platform details, callsign and an
 * instrumentation byte.
 */
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    public class TcOrbatPlayer
    {
		[XmlAttribute("id")]
		public ushort Id { get; set; }

		[XmlAttribute("forcename")]
		public string ForceName { get; set; }

		[XmlAttribute("forcetype")]
		public byte ForceType { get; set; }

		[XmlAttribute("colour")]
		public byte Colour { get; set; }

		[XmlAttribute("parentid")]
		public ushort ParentId { get; set; }

		/// <summary>
		/// Typed as ushort, so the platformname attribute must hold a whole number from 0 to 65535,
		/// or deserialisation throws.
		/// </summary>
		[XmlAttribute("platformname")]
		public ushort PlatformName { get; set; }

		[XmlAttribute("platformtype")]
		public byte PlatformType { get; set; }

		[XmlAttribute("callsign")]
		public string Callsign { get; set; }

		[XmlAttribute("instrumentation")]
		public byte Instrumentation { get; set; }
	}
}
