/*
 * Maps one point of interest to a single XML element whose name, type and coordinates are all
 * attributes, for XmlSerializer to read and write.
 */
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    /// <summary>
    /// One point of interest in a TcPoiStore.
    /// </summary>
    public class TcPointOfInterestItem
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Type")]
        public TcPointOfInterestType Type { get; set; }

        [XmlAttribute("Latitude")]
        public double Latitude { get; set; }

        [XmlAttribute("Longitude")]
        public double Longitude { get; set; }
    }
}
