/*
 * Invite record with an id attribute and nested recipient, sender and set elements, each mapped to
 * its own serialisable type.
 */
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    // returned by android version

    public class GroupInviteInfo
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlElement("recipient")]
        public GroupMember Recipient { get; set; }

        [XmlElement("sender")]
        public GroupMember Sender { get; set; }

        [XmlElement("set")]
        public GroupSet Set { get; set; }
    }
}
