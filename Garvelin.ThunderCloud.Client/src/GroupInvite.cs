using System;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    /// <summary>
    /// XmlSerializer reads and writes a DateTime attribute in xs:dateTime form.
    /// </summary>
    [XmlRoot("invite")]
    public class GroupInvite // used by create operations
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("senderid")]
        public int SenderId { get; set; } // for incoming invites

        [XmlAttribute("sender")]
        public string Sender { get; set; } // for incoming invites

        [XmlAttribute("set")]
        public int SetId { get; set; } // for incoming invites
        
        [XmlAttribute("setname")]
        public string SetName { get; set; } // for incoming invites

        [XmlAttribute("timestamp")] // not sure if this works
        public DateTime Timestamp { get; set; } // for incoming invites
    }
}
