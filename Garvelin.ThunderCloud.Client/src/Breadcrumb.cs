/*
 * XML-mapped trail of one user: the user's id and name as attributes, and an ordered list of point
 * elements under a points wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    // returned by android version

    public class Breadcrumb
    {
        [XmlAttribute("userid")]
        public int UserId { get; set; }

        [XmlAttribute("username")]
        public string UserName { get; set; }

        [XmlArray("points")]
        [XmlArrayItem("point")]
        public List<BreadcrumbPoint> Points { get; set; }
    }
}
