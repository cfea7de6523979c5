/*
 * XML list of points of interest, with one PointOfInterest element per item inside a
 * PointsOfInterest wrapper.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Garvelin.ThunderCloud.Client
{
    public class TcPoiStore
    {
        [XmlArray("PointsOfInterest")]
        [XmlArrayItem("PointOfInterest")]
        public List<TcPointOfInterestItem> PointsOfInterest { get; set; }
    }
}
