using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    // returned by android version - the details of the asked users
    [XmlRoot("root")]
    public class PeerUserInfoList
    {
        public PeerUserInfoList()
        {
        }

        [XmlArray("users")]
        [XmlArrayItem("user")]
        public List<PeerUserInfo> Users { get; set; }
    }
}
