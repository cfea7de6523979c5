using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    // returned by android version - group membership

    [XmlRoot("root")]
    public class GroupMembership
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public GroupMembership()
        {
        }

        [XmlElement("error")]
        public string Error { get; set; }    // not used by android but will be needed by W10 as it is strongly typed return value

        [XmlElement("status")]
        public string Status { get; set; }   // not used by android but will be needed by W10 as it is strongly typed return value

        [XmlArray("groups")]
        [XmlArrayItem("group")]
        public List<Group> Groups { get; set; }
    }
}
