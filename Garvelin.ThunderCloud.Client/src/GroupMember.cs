using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    /// <summary>
    /// A user as a member of a group, a mission or an invite.
    /// </summary>
    public class GroupMember
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
