/*
 * A double-precision X/Y point that converts to and from System.Drawing.PointF and parses two
 * latitude/longitude text forms into a point, with longitude as X and latitude as Y. FromDMS first
 * tries a compact concatenated degrees, minutes and seconds pattern, then a decimal pattern with
 * an optional sign or compass letter, and returns null when neither matches. DMSToDegrees turns
 * the parsed parts into signed decimal degrees. Location derives from this class and maps its
 * Longitude to X and its Latitude to Y.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace PRITEDEX.Freedom.Domain
{
    /// <summary>
    /// A System.Drawing.PointF class with doubles instead of floats - implicitly convertable from a PointF instance.
    /// </summary>
    [Serializable]
    public class PrecisionPoint
    {
        private double _x;
        private double _y;

        /// <summary>
        /// The instance's own coordinates are not used; the result is a new point built from the
        /// PointF's X and Y.
        /// </summary>
        public PrecisionPoint FromPointF(PointF point)
        {
            return new PrecisionPoint(point.X, point.Y);
        }

        public PrecisionPoint(double x, double y)
        {
            this._x = x;
            this._y = y;
        }

        public PrecisionPoint(PointF pt)
        {
            this._x = pt.X;
            this._y = pt.Y;
        }

        public static PrecisionPoint FromDMS(string stringInLatLongFormat)
        {
            // Latitude degrees are exactly two digits, while longitude degrees take two or three,
            // greedily. For example, "2205S15011E" gives latitude -(22 + 5/60), about -22.0833,
            // and longitude 150 + 11/60, about 150.1833.
            Regex rx = new Regex(
                @"^(?<latdeg>[0-9]{2,2})(?<latmin>[0-9]{2,2})?(?<latsec>[0-9]{0,3})" +
                    @"(?<latcompass>[NS])" +
                @"(?<longdeg>[0-9]{2,3})(?<longmin>[0-9]{2,2})?(?<longsec>[0-9]{0,3})" +
                    @"(?<longcompass>[EW])$");

            Match m = rx.Match(stringInLatLongFormat);
            if (m.Success)
            {
                int latdeg = int.Parse(m.Groups["latdeg"].Value);
                int latmin = m.Groups["latmin"].Success ? int.Parse(m.Groups["latmin"].Value) : 0;
                int latsec = 0;
                // The seconds group can match zero digits, so it succeeds with an empty value; the
                // length check keeps int.Parse from seeing an empty string.
                if (m.Groups["latsec"].Success && m.Groups["latsec"].Value.Length > 0)
                    latsec = int.Parse(m.Groups["latsec"].Value);

                string latcompass = m.Groups["latcompass"].Value;

                int longdeg = int.Parse(m.Groups["longdeg"].Value);
                int longmin = m.Groups["longmin"].Success ? int.Parse(m.Groups["longmin"].Value) : 0;
                int longsec = 0;
                if (m.Groups["longsec"].Success && m.Groups["longsec"].Value.Length > 0)
                    longsec = int.Parse(m.Groups["longsec"].Value);
                string longcompass = m.Groups["longcompass"].Value;

                double lat = DMSToDegrees(latdeg, latmin, latsec, latcompass);
                double lon = DMSToDegrees(longdeg, longmin, longsec, longcompass);

                // The constructor takes x first, so longitude goes before latitude.
                return new PrecisionPoint(lon, lat);
            }
            else
            {
                // This pattern is not anchored, so it can match inside a longer string. Both
                // numbers need a decimal point and whitespace between them, so "S22.5 150.25"
                // gives latitude -22.5 and longitude 150.25.
                Match m2 = Regex.Match(stringInLatLongFormat, @"(?<LatitudeDirection>[\+\-NS])?(?<Latitude>\d+\.\d+)\s+(?<LongitudeDirection>[\+\-EW])?(?<Longitude>\d+\.\d+)", RegexOptions.IgnoreCase);
                if (m2.Success)
                {
                    // The invariant culture reads the dot whatever the machine's culture.
                    double lat = double.Parse(m2.Groups["Latitude"].Value, CultureInfo.InvariantCulture);
                    double lon = double.Parse(m2.Groups["Longitude"].Value, CultureInfo.InvariantCulture);

                    // IgnoreCase lets the regex accept "s" and "w", so these checks compare in
                    // capitals.
                    if (m2.Groups["LatitudeDirection"].Value.ToUpper() == "S" || m2.Groups["LatitudeDirection"].Value == "-")
                        lat *= -1;
                    if (m2.Groups["LongitudeDirection"].Value.ToUpper() == "W" || m2.Groups["LongitudeDirection"].Value == "-")
                        lon *= -1;
                    return new PrecisionPoint(lon, lat);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Only the first character of the direction is checked, in either case, and a W or S
        /// prefix makes the result negative.
        /// </summary>
        private static double DMSToDegrees(double degrees, double minutes, double seconds, string direction)
        {
            double dec = degrees;
            dec += minutes / 60.0;
            dec += seconds / 3600;
            if ((direction.StartsWith("W") || direction.StartsWith("w")) || (direction.StartsWith("S") || direction.StartsWith("s")))
            {
                dec *= -1;
            }
            return dec;
        }


        /// <summary>
        /// XmlSerializer does not write X and Y, so XML carries the coordinates through subclass
        /// properties such as Location's Latitude and Longitude.
        /// </summary>
        [XmlIgnore()]
        public double X
        {
            get { return this._x; }
            set { this._x = value; }
        }

        [XmlIgnore()]
        public double Y
        {
            get { return this._y; }
            set { this._y = value; }
        }

        /// <summary>
        /// A point at exactly latitude 0 and longitude 0, such as one from Location's parameterless
        /// constructor, also counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.X == 0 && this.Y == 0; }
        }


        public override string ToString()
        {
            return string.Format("X={0}, Y={1}", X, Y);
        }

        /// <summary>
        /// Each double is cast to float, so precision is lost.
        /// </summary>
        public static IList<PointF> ConvertList(IList<PrecisionPoint> list)
        {
            IList<PointF> newList = new List<PointF>(list.Count);
            for (int i = 0; i < list.Count; i++)
                newList.Add(new PointF((float)list[i].X, (float)list[i].Y));
            return newList;
        }

        public static implicit operator PrecisionPoint(PointF pt)
        {
            return new PrecisionPoint(pt);
        }

        public PointF ToPointF()
        {
            return new PointF((float)this._x, (float)this._y);
        }
    }

}
