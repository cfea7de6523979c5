/*
 * One tracker record read from attributes of a tracker element: IMEI, name, phone number and an
 * error field.
 */
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
	// returned by android version

    [XmlRoot("tracker")]
    public class TrackerInfo
    {
        [XmlAttribute("error")]
        public string Error { get; set; }

        [XmlAttribute("imei")]
        public string Imei { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("phone")]
        public string Phone { get; set; }
    }
}
