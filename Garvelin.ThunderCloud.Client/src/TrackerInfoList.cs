using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    // returned by android version - this is the list of garvelin trackers

    [XmlRoot("root")]
    public class TrackerInfoList
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public TrackerInfoList()
        {

        }

        [XmlArray("trackers")]
        [XmlArrayItem("tracker")]
        public List<TrackerInfo> Trackers { get; set; }
    }
}
