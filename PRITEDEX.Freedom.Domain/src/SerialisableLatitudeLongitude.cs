/*
 * Carries only latitude and longitude, as XML attributes under a Location root element, so
 * altitude is left out. The static helpers convert whole lists in either direction between this
 * type and Location. ToLocation rebuilds a Location with zero altitude.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Garvelin.Common;

namespace PRITEDEX.Freedom.Domain
{
    /// <summary>
    /// This is a class to uniquely identify XML elements when we specifically want Latitude and Longitude
    /// serialised without altitude or other info.
    /// </summary>
    [XmlRoot("Location")]
    public class SerialisableLatitudeLongitude
    {
        public static IList<SerialisableLatitudeLongitude> ListFromLocationList(IList<Location> locations)
        {
            // A round trip through LocationListFromList returns zero altitudes.
            return locations.Convert(l => new SerialisableLatitudeLongitude(l));
        }
        public static IList<Location> LocationListFromList(IList<SerialisableLatitudeLongitude> slls)
        {
            return slls.Convert(sll => sll.ToLocation());
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create instances.
        /// </summary>
        public SerialisableLatitudeLongitude()
        { }

        public SerialisableLatitudeLongitude(Location location)
        {
            Latitude = location.Latitude;
            Longitude = location.Longitude;
        }

        [XmlAttribute("latitude")]
        public double Latitude { get; set; }

        [XmlAttribute("longitude")]
        public double Longitude { get; set; }

        public Location ToLocation()
        {
            return new Location(Latitude, Longitude);
        }

    }
}
