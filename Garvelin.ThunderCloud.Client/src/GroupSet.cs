using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    /// <summary>
    /// The set of groups an invite asks the recipient to join.
    /// </summary>
    public class GroupSet
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
