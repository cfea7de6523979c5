/*
 * Maps the server's XML reply, whose root element is root, for XmlSerializer. Each element is
 * optional: anything missing from the XML stays null, or zero or false for value types. Upgrade
 * describes the nested upgrade element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    [XmlRoot("root")]
    public class ThunderCloudResponse
    {
        [XmlElement("error")]
        public string Error { get; set; }
        [XmlElement("errorcode")]
        public int ErrorCode { get; set; }
        [XmlElement("status")]
        public string Status { get; set; }
        [XmlElement("tag")]
        public string Tag { get; set; }
        [XmlElement("upgrade")]
        public Upgrade Upgrade { get; set; }
        /// <summary>
        /// Breadcrumbs and TrackerBreadcrumbs both use trail items, and they are told apart only by
        /// their container elements.
        /// </summary>
        [XmlArray("breadcrumbs")]
        [XmlArrayItem("trail")]
        public List<Breadcrumb> Breadcrumbs { get; set; }
        [XmlArray("trackerbreadcrumbs")]
        [XmlArrayItem("trail")]
        public List<Breadcrumb> TrackerBreadcrumbs { get; set; }
        [XmlArray("groups")]
        [XmlArrayItem("group")]
        public List<Group> Groups { get; set; }
        [XmlElement("orbat")]
        public TcOrbat Orbat { get; set; }
        [XmlElement("supergroup")]
        public Supergroup Supergroup { get; set; }
        /// <summary>
        /// Superuser, GroupId and GroupName are read from attributes on the root element rather
        /// than from child elements.
        /// </summary>
        [XmlAttribute("superuser")]
        public bool Superuser { get; set; }
        [XmlAttribute("groupid")]
        public int GroupId { get; set; }
        [XmlAttribute("groupname")]
        public string GroupName { get; set; }
        [XmlElement("PointsOfInterestStore")]
        public TcPoiStore PoiStore { get; set; }
        [XmlArray("invites")]
        [XmlArrayItem("invite")]
        public List<GroupInvite> GroupInvites { get; set; }
        [XmlElement("inviteinfo")]
        public GroupInviteInfo InviteInfo { get; set; }
        
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the instance.
        /// </summary>
        public ThunderCloudResponse()
        {
        }
    }

    /// <summary>
    /// Read from the upgrade element's attributes, which give whether an upgrade is required and
    /// which version it is.
    /// </summary>
    public class Upgrade
    {
        [XmlAttribute("required")]
        public bool Required { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        public Upgrade()
        {
        }

    }
}
