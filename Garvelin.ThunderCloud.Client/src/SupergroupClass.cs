using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    /// <summary>
    /// A class of members within a supergroup.
    /// </summary>
    public class SupergroupClass
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
