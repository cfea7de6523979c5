using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Garvelin.Common;
using System.Globalization;

namespace PRITEDEX.Freedom.Domain
{
    /// <summary>
    /// This class is named Location rather than Position.
    /// It has a latitude and longitude value.
    /// Altitude was previously included in this class but was removed - any usage of altitude
    /// should be calculated from a route / planned route, or otherwise defined
    /// in a <see cref="RouteLeg"/> or <see cref="StreamlinedSearchTrackPoint"/> or envelope that contains one or more locations.
    /// </summary>
    [Serializable]
    public class Location : PrecisionPoint
    {
        /// <summary>
        /// Stored apart from the base point, which holds only X and Y; every constructor that takes
        /// an altitude writes it here.
        /// </summary>
        protected float _altitudeMetres;

        /// <summary>
        /// Interpolates the given locations. Interpolation removes locations that do not inform the path of a 
        /// coarse line with straight segments. For example, drawing a straight
        /// line between the first and last locations would result in the middle ones
        /// becoming not visible by the drawing system (for being in-line).
        /// </summary>
        public static IList<Location> Interpolate(ICollection<Location> locations)
        {
            // The capacity is only a guess at how many points survive thinning; the list grows
            // past it when needed.
            IList<Location> interpolatedLocations = new List<Location>(locations.Count / 2);

            Location lastInserted = null;
            Location prev = null;
            // The reference bearing is taken from the first step after each kept point, so a point
            // is kept only when its heading from the last kept point turns away from that
            // reference.
            Bearing? bearing = null;
            foreach(Location location in locations)
            {
                if (lastInserted == null)
                {
                    // Always add the beginning.
                    lastInserted = location;
                    interpolatedLocations.Add(location);
                }
                else
                {
                    // Calculate the bearing from the last inserted location to the current and 
                    // add if the bearing changes by more than 1 degree.
                    Bearing curBearing = CalculationService.GetBearing(lastInserted, location);
                    // The first bearing after the start only sets the reference; that point itself
                    // is never added here.
                    if (bearing == null)
                    {
                        bearing = curBearing;
                    }
                    else
                    {
                        // The difference wraps into 0-360, so it is shifted to -180..180 to
                        // compare the smaller turn either way (359 degrees is a 1 degree turn).
                        if (Math.Abs(((curBearing - bearing.Value).Degrees + 180f) % 360f - 180f) > 1.0f)
                        {
                            // Add and update reference points.
                            lastInserted = location;
                            bearing = curBearing;
                            interpolatedLocations.Add(location);
                        }
                    }
                }

                // Tracks the final element so the end can be appended even when it was not kept by
                // the bearing test.
                prev = location;
            }

            // Always add the end.
            if (prev != null && interpolatedLocations.Count > 0 && interpolatedLocations[interpolatedLocations.Count - 1] != prev)
                interpolatedLocations.Add(prev);

            // An empty input gives an empty list. A single location is returned once, because the
            // end check sees it is already the last entry.
            return interpolatedLocations;
        }

        /// <summary>
        /// Removes locations that are in close proximity to one-another.
        /// </summary>
        /// <param name="locations">A list of locations.</param>
        /// <param name="metersPerPixel">Based on the drawing, the distance that is represented by one pixel.</param>
        public static IList<Location> RemoveLocationsInCloseProximity(ICollection<Location> locations, float metersPerPixel)
        {
            // A capacity of a quarter of the input is a sizing hint only.
            IList<Location> newLocations = new List<Location>(locations.Count / 4);

            Location lastInserted = null;
            Location prev = null;
            // Zero means that no reference distance has been recorded yet. This also happens when
            // the second point lies exactly on the first.
            float lastDistance = 0.0f;
            foreach (Location location in locations)
            {
                if (lastInserted == null)
                {
                    // Always add the beginning.
                    lastInserted = location;
                    newLocations.Add(location);
                }
                else
                {
                    // Add a location if the distance from the last added is far enough.
                    float thisDistance = CalculationService.DistanceBetween(lastInserted, location).Metres;
                    // While lastDistance is zero, a point within 3 pixels only records its distance
                    // and is not added.
                    if (lastDistance == 0.0f && (thisDistance / metersPerPixel) <= 3)
                    {
                        lastDistance = thisDistance;
                    }
                    else
                    {
                        // A point is kept once it lies more than 3 pixels from the last kept
                        // point. For example, at 10 metres per pixel it must be over 30 metres
                        // away. A metersPerPixel of zero makes every positive distance pass.
                        if ((thisDistance / metersPerPixel) > 3)
                        {
                            // Add and update reference points.
                            lastInserted = location;
                            lastDistance = thisDistance;
                            newLocations.Add(location);
                        }
                    }
                }

                prev = location;
            }

            // Always add the end.
            if (prev != null && newLocations.Count > 0 && newLocations[newLocations.Count - 1] != prev)
                newLocations.Add(prev);

            // The first and last locations are always kept when the input is not empty.
            return newLocations;
        }

        /// <summary>
        /// Returns whether the given latitude is between -90N and 90S.
        /// </summary>
        public static bool IsValidLatitude(double latitude)
        {
            // Both bounds are inclusive, so exactly -90 and 90 are valid.
            return latitude >= -90.0 && latitude <= 90.0;
        }

        /// <summary>
        /// Returns whether the given longitude is between -180W and 180E.
        /// </summary>
        public static bool IsValidLongitude(double longitude)
        {
            return longitude >= -180.0 && longitude <= 180.0;
        }

        /// <summary>
        /// Returns whether the given latitude and longitude are within a valid range.
        /// </summary>
        public static bool IsValidLocation(double latitude, double longitude)
        {
            // Same inclusive ranges as IsValidLatitude and IsValidLongitude combined.
            return latitude >= -90.0 && latitude <= 90.0 && longitude >= -180.0 && longitude <= 180.0;
        }

        /// <summary>
        /// This Constructor sets the Latitude and Longitude to zero.
        /// </summary>
        public Location()
            : base(0.0, 0.0)
        {
        }


        /// <summary>
        /// Copying a given location.
        /// </summary>
        public Location(Location sourceLocation)
            : this(sourceLocation.Latitude, sourceLocation.Longitude, sourceLocation.AltitudeMetres)
        {
        }

        /// <summary>
        /// This Constructor sets the Latitude and Longitude as defined in the values.
        /// </summary>
        public Location(int latDegrees, int latMinutes, double latSeconds, CompassPoint latDirection, int lngDegrees, int lngMinutes, double lngSeconds, CompassPoint lngDirection)
            : this(ToDecimalDegress(latDegrees, latMinutes, latSeconds, latDirection), ToDecimalDegress(lngDegrees, lngMinutes, lngSeconds, lngDirection))
        {
        }

        /// <summary>
        /// This Constructor sets the Latitude and Longitude as defined in the values.
        /// </summary>
        /// <param name="lat">Latitude in Degrees</param>
        /// <param name="lon">Longitude in Degrees</param>
        /// <param name="alt">Altitude in Distance Object</param>
        public Location(double lat, double lon, Distance alt)
            : this(lat, lon, alt.Metres)
        {
        }

        /// <summary>
        /// This Constructor sets the Latitude, Longitude and Altitude as defined in the values.
        /// </summary>
        /// <param name="lat">Latitude in Degrees</param>
        /// <param name="lon">Longitude in Degrees</param>
        /// <param name="altitudeMeters">Altitude in metres</param>
        public Location(double lat, double lon, float altitudeMeters)
            : base(lon, lat)
        {
            // The base constructor takes (x, y), so longitude goes first as X and latitude goes
            // second as Y.
            _altitudeMetres = altitudeMeters;
        }

        /// <summary>
        /// This Constructor sets the Latitude and Longitude as defined in the values and the Altitude to zero.
        /// </summary>
        /// <param name="lat">Latitude in Degrees</param>
        /// <param name="lon">Longitude in Degrees</param>
        public Location(double lat, double lon)
            : this(lat, lon, 0.0f)
        {
        }

        /// <summary>
        /// Copies the position but replaces its altitude.
        /// </summary>
        public Location(Location position, float newAltitude)
            : this(position.Latitude, position.Longitude, newAltitude)
        { }



        /// <summary>
        /// Tries parsing one of the supported string formats into a <see cref="Location"/> instance.
        /// If an appropiate version is not found, returns null.
        /// The supported formats are:
        /// Decimal: "14.9184 150.2017"
        /// DMS (optional S and E letters): "S14° 55' 6.2544", "E150° 12' 6.1512" - with and without degree number minute symbols, and with the E and S in any position
        /// Decimal degrees minutes: "S22 05.6954" with and without S symbol eg "22 05.6954", with and without degree number minute symbols.
        /// Degrees minutes concatenated: "2205S15011E" - with 2 digits for the latitude degrees and 3 digits for the longitude degrees.
        /// </summary>
        public static Location Parse(string str)
        {
            // Upper-casing lets the regexes match only capital compass letters whatever case was
            // typed. Trim allows surrounding whitespace before the anchored patterns.
            str = str.Trim().ToUpper();

            // Plain decimals need a fractional part on both numbers, for example "14.9184
            // 150.2017" or "-14.9,150.2". Integers like "14 150" fall through to the later
            // patterns.
            Match m = Regex.Match(str, @"\A(\-?\d+\.\d+)\s*[,|\s]\s*(\-?\d+\.\d+)\Z");
            if (m.Success)
            {
                return new Location(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
            }
            else
            {
                // Degrees Min Sec - with and without symbols
                Match degreesMinsSecsMatch =
                    Regex.Match(str,
                        @"\A([NS])?\s*(\d+)\s*[°|\s]\s*(\d+)\s*['|\s]\s*(\d+\.?\d*)\s*[""|\s]?\s*([NS])?\s*?[,|\s]\s*([WE])?\s*(\d+)\s*[°|\s]\s*(\d+)\s*['|\s]\s*(\d+\.?\d*)\s*[""|\s]?\s*([WE])?\Z");
                if (degreesMinsSecsMatch.Success)
                {
                    // Group numbering starts at 1 because group 0 is the whole match. The shared
                    // index walks through the latitude groups first, then continues into the
                    // longitude groups.
                    int index = 1;
                    return new Location(
                        ParseDegreesMinsSecsValue(degreesMinsSecsMatch, false, ref index),
                        ParseDegreesMinsSecsValue(degreesMinsSecsMatch, true, ref index)
                        );
                }
                else
                {
                    // Degrees Decimal Min - with and without symbols.
                    Match degreesMinsMatch =
                        Regex.Match(str,
                            @"\A([NS])?\s*(\d+)\s*[°|\s]\s*(\d+\.?\d+?)\s*['|\s]?\s*([NS])?\s*[,|\s]\s*([EW])?\s*(\d+)\s*[°|\s]\s*(\d+\.?\d+?)\s*['|\s]?\s*([EW])?\Z");
                    if (degreesMinsMatch.Success)
                    {
                        int index = 1;
                        return new Location(
                            ParseDegreesMinsValue(degreesMinsMatch, false, ref index),
                            ParseDegreesMinsValue(degreesMinsMatch, true, ref index)
                            );
                    }
                    else
                    {
                        // Degrees Min concatenated.
                        Match concatenatedMatch =
                            Regex.Match(str,
                                @"\A(\d{2})(\d{2})([NS])(\d{3})(\d{2})([EW])\Z");
                        // For example, "2205S15011E" gives 22 degrees 05 minutes south and 150
                        // degrees 11 minutes east, about -22.0833 and 150.1833.
                        if (concatenatedMatch.Success)
                        {
                            int index = 1;
                            return new Location(
                                ParseDegreesMinsValue(concatenatedMatch, false, ref index),
                                ParseDegreesMinsValue(concatenatedMatch, true, ref index)
                                );
                        }
                        else
                        {
                            // Input that matches none of the formats yields null rather than
                            // throwing.
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one coordinate from consecutive groups in this order: optional leading letter,
        /// degrees, minutes, seconds, optional trailing letter. It advances index past all five, so
        /// the next call starts at the next coordinate.
        /// </summary>
        private static double ParseDegreesMinsSecsValue(Match degreesMinsSecsMatch, bool eastWest, ref int index)
        {
            char valueNotNegative; char valueNegative;
            if (eastWest)
            {
                valueNotNegative = 'E';
                valueNegative = 'W';
            }
            else
            {
                valueNotNegative = 'N';
                valueNegative = 'S';
            }

            double sign = 1;
            // An unmatched optional letter group is empty, but it still takes up a group slot, so
            // the index must skip it.
            if (String.IsNullOrEmpty(degreesMinsSecsMatch.Groups[index].Value))
                index++;
            else
            {
                if (degreesMinsSecsMatch.Groups[index].Value[0] == valueNotNegative ||
                    degreesMinsSecsMatch.Groups[index].Value[0] == valueNegative)
                {
                    char compass = degreesMinsSecsMatch.Groups[index].Value[0];
                    // A trailing letter overrides a leading one. With no letter the value stays
                    // positive.
                    sign = (compass == 'S' || compass == 'W') ? -1 : 1;
                    index++;
                }
            }
            int degree = int.Parse(degreesMinsSecsMatch.Groups[index++].Value);
            int min = int.Parse(degreesMinsSecsMatch.Groups[index++].Value);
            double sec = double.Parse(degreesMinsSecsMatch.Groups[index++].Value,
                                       CultureInfo.InvariantCulture);
            if (String.IsNullOrEmpty(degreesMinsSecsMatch.Groups[index].Value))
                index++;
            else
            {
                if (degreesMinsSecsMatch.Groups[index].Value[0] == valueNotNegative ||
                    degreesMinsSecsMatch.Groups[index].Value[0] == valueNegative)
                {
                    char compass = degreesMinsSecsMatch.Groups[index].Value[0];
                    sign = (compass == 'S' || compass == 'W') ? -1 : 1;
                    index++;
                }
            }
            // For example, S14 55' 6.2544" gives -(14 + 55/60 + 6.2544/3600), about -14.9184.
            return sign * (degree + (min / 60.0) + (sec / 3600.0));
        }

        /// <summary>
        /// Same group walk as the seconds version, but with four groups: optional letter, degrees,
        /// decimal minutes, optional letter.
        /// </summary>
        private static double ParseDegreesMinsValue(Match degreesMinsSecsMatch, bool eastWest, ref int index)
        {
            char valueNotNegative; char valueNegative;
            if (eastWest)
            {
                valueNotNegative = 'E';
                valueNegative = 'W';
            }
            else
            {
                valueNotNegative = 'N';
                valueNegative = 'S';
            }

            double sign = 1;
            if (String.IsNullOrEmpty(degreesMinsSecsMatch.Groups[index].Value))
                index++;
            else
            {
                if (degreesMinsSecsMatch.Groups[index].Value[0] == valueNotNegative ||
                    degreesMinsSecsMatch.Groups[index].Value[0] == valueNegative)
                {
                    char compass = degreesMinsSecsMatch.Groups[index].Value[0];
                    sign = (compass == 'S' || compass == 'W') ? -1 : 1;
                    index++;
                }
            }
            int degree = int.Parse(degreesMinsSecsMatch.Groups[index++].Value);
            double min = double.Parse(degreesMinsSecsMatch.Groups[index++].Value,
                                       CultureInfo.InvariantCulture);
            if (String.IsNullOrEmpty(degreesMinsSecsMatch.Groups[index].Value))
                index++;
            else
            {
                if (degreesMinsSecsMatch.Groups[index].Value[0] == valueNotNegative ||
                    degreesMinsSecsMatch.Groups[index].Value[0] == valueNegative)
                {
                    char compass = degreesMinsSecsMatch.Groups[index].Value[0];
                    sign = (compass == 'S' || compass == 'W') ? -1 : 1;
                    index++;
                }
            }
            // For example, S22 05.6954 gives -(22 + 5.6954/60), about -22.0949.
            return sign * (degree + (min / 60.0));
        }

        /// <summary>
        /// This method gets and sets the Latitude of the Location in Decimal Degrees.
        /// </summary>
        public double Latitude
        {
            // Latitude is stored as the Y of the base point.
            get { return Y; }
            set { Y = value; }
        }

        /// <summary>
        /// This method gets and sets the Longitude of the Location in Decimal Degrees.
        /// </summary>
        public double Longitude
        {
            // Longitude is stored as the X of the base point.
            get { return X; }
            set { X = value; }
        }

        /// <summary>
        /// This method gets the Altitude of the Location in meters.
        /// </summary>
        [XmlIgnore()]
        [Obsolete("Replaced with AltitudeMetres. Units should be specified or the Distance wrapper should be used.")]
        public float Altitude
        {
            get { return _altitudeMetres; }
            set { _altitudeMetres = value; }
        }

        /// <summary>
        /// Not marked XmlIgnore, so this is the altitude that XML serialisation writes and reads.
        /// </summary>
        public float AltitudeMetres
        {
            get { return _altitudeMetres; }
            set { _altitudeMetres = value; }
        }

        /// <summary>
        /// Creates a location from a latitude and a longitude given in degrees and decimal minutes.
        /// </summary>
        public static Location Parse(string latitudeDecimalMinutes, string longitudeDecimalMinutes)
        {
            // The invariant culture reads the dot, as the single-string Parse does.
            return new Location(
                DecimalMinutesToDecimalDegrees(double.Parse(latitudeDecimalMinutes, CultureInfo.InvariantCulture)),
                DecimalMinutesToDecimalDegrees(double.Parse(longitudeDecimalMinutes, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Takes in degrees and decimal minutes concatenated eg:
        /// -12239.07 gets converted to -(122 + 39.07 / 60)
        /// </summary>
        private static double DecimalMinutesToDecimalDegrees(double decimalMinutesValue)
        {
            int sign = Math.Sign(decimalMinutesValue);
            // Dividing by 100 splits degrees from minutes: 12239.07 becomes 122.3907, where 122 is
            // the degrees.
            double d = Math.Abs(decimalMinutesValue) / 100;
            double i = Math.Floor(d);
            // The fraction times 100 gives the minutes back (39.07), and dividing by 60 turns them
            // into degrees (about 0.6512).
            double f = (d - i) * 100 / 60;
            // The sign is applied after working on the absolute value, so -12239.07 gives about
            // -122.6512.
            return (i + f) * sign;
        }

        /// <summary>
        /// Compares latitude, longitude and altitude within the given margin.
        /// </summary>
        public static bool CheckEqualsWithinRange(Location l1, Location l2, double margin)
        {
            // Both bounds are strict, so a margin of zero never returns true. The same margin is
            // applied to degrees and to metres of altitude.
            return
                (((l1.X > (l2.X - margin)) && (l1.X < (l2.X + margin))) &&
                ((l1.Y > (l2.Y - margin)) && (l1.Y < (l2.Y + margin))) &&
                ((l1._altitudeMetres > (l2._altitudeMetres - margin)) && (l1._altitudeMetres < (l2._altitudeMetres + margin)))
                );
        }

        /// <summary>
        /// Converts degrees, minutes and seconds to decimal degrees. 
        /// </summary>
        public static double ToDecimalDegress(int degrees, int minutes, double seconds, CompassPoint direction)
        {
            double dec = degrees;
            dec += minutes / 60.0;
            dec += seconds / 3600.0;
            // Degrees should be given as non-negative; the sign comes only from the direction.
            if (direction == CompassPoint.West || direction == CompassPoint.South)
            {
                dec *= -1.0;
            }
            return dec;
        }

        /// <summary>
        /// Converts decimal degrees to degrees, minutes, seconds. 
        /// </summary>
        private static void ToDMS(double decimalDegrees, bool isLatitude, out short degrees, out short minutes, out double seconds, out CompassPoint direction)
        {
            if (decimalDegrees < 0.0)
            {
                direction = (isLatitude ? CompassPoint.South : CompassPoint.West);
            }
            else
            {
                direction = (isLatitude ? CompassPoint.North : CompassPoint.East);
            }
            double dec = Math.Abs(decimalDegrees);
            // Takes the absolute value before flooring, so the parts are non-negative and the sign
            // is carried by direction.
            degrees = (short)Math.Floor(Math.Abs(decimalDegrees));
            dec -= degrees;
            dec *= 60.0;
            minutes = (short)Math.Floor(dec);
            dec -= minutes;
            // Seconds are rounded to 8 places to trim floating-point residue, for example
            // 59.99999999997 becomes 60.0.
            seconds = Math.Round(dec * 60.0, 8);
        }

        #region Miscellaneous


        public override string ToString()
        {
            // Uses the current culture, so the decimal separator may differ between machines.
            return string.Format("Lat(Y)={0}, Lon(X)={1}, Alt(Z)={2}", Latitude, Longitude, AltitudeMetres);
        }

        public string ToDecimalLatitudeLongitudeString()
        {
            return string.Format("{0}, {1}", Latitude, Longitude);
        }

        public string ToString(int decimalPlaces, bool appendAltitude)
        {
            // The constructor argument is only a capacity. The loop builds one '0' per decimal
            // place, so 3 gives the format "0.000".
            StringBuilder sbFormat = new StringBuilder(decimalPlaces);
            for (int i = 0; i < decimalPlaces; i++)
                sbFormat.Append('0');
            string format = sbFormat.ToString();

            // With zero decimal places the format becomes "0.", which rounds to whole numbers.
            return string.Format(
                "Lat(Y)" + "=" + "{0:0." + format + "},"
                + " " + "Lon(X)" + "=" + "{1:0." + format + "}",
                Latitude, Longitude)
                + (appendAltitude ? string.Format(", Alt(Z)" + "=" + "{0:0." + format + "}", AltitudeMetres) : "")
                ;
        }

        #endregion Miscellaneous

        #region ICloneable Members

        public Location Copy()
        {
            return new Location(Latitude, Longitude, this.AltitudeMetres);
        }


        #endregion ICloneable Members

        /// <summary>
        /// Returns whether the  latitude and longitude are within a valid range.
        /// </summary>
        public bool IsValid
        {
            // Uses the same inclusive ranges as the static IsValidLocation.
            get { return Latitude >= -90.0 && Latitude <= 90.0 && Longitude >= -180.0 && Longitude <= 180.0; }
        }

        /// <summary>
        /// Ignored by XML because AltitudeMetres already serialises the same field.
        /// </summary>
        [XmlIgnore]
        public Distance AltitudeDistance { get { return new Distance(_altitudeMetres, DistanceUnit.Metres); } set { _altitudeMetres = value.Metres; } }
    }
}
