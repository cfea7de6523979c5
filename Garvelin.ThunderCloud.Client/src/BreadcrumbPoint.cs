/*
 * One position in a breadcrumb trail, read entirely from XML attributes as floats plus a boolean.
 */
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    // returned by android version

    public class BreadcrumbPoint
    {
        [XmlAttribute("lat")]
        public float Lat { get; set; }

        [XmlAttribute("lon")]
        public float Lon { get; set; }

        [XmlAttribute("alt")]
        public float Alt { get; set; }

        [XmlAttribute( "head")]
        public float Head { get; set; }

        /// <summary>
        /// XmlSerializer reads this as an xsd boolean, so the attribute must be true, false, 1 or
        /// 0.
        /// </summary>
        [XmlAttribute("isstart")]
        public bool IsStart { get; set; }
    }
}
