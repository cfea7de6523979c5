/*
 * XML container holding a list of group entries and a list of player entries, each inside its own
 * wrapper element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Garvelin.ThunderCloud.Client
{
    public class TcOrbat
    {
		[XmlArray("groups")]
		[XmlArrayItem("group")]
		public List<TcOrbatGroup> Groups { get; set; }

		[XmlArray("players")]
		[XmlArrayItem("player")]
		public List<TcOrbatPlayer> Players { get; set; }
	}
}
