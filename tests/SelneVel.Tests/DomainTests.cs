/*
 * Checks the domain library's geographic and unit types: coordinate parsing in many layouts,
 * formatting and XML round trips, bearing arithmetic, distance and projection maths, unit
 * conversions, enum wrappers for option lists, device range flags and DMS point parsing.
 * Everything runs in memory. One test switches CurrentCulture and restores it in a finally block,
 * so later tests see the original culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRITEDEX.Freedom.Domain;
using Xunit;

namespace SelneVel.Tests
{
    public class DomainTests
    {
        [Fact]
        public void Location_ParsesEveryFormat()
        {
            // Surrounding spaces are trimmed and a comma separates the two decimal degrees.
            var dec = Location.Parse(" -14.9184, 150.2017 ");
            Assert.Equal(-14.9184, dec.Latitude, 6);
            Assert.Equal(150.2017, dec.Longitude, 6);

            // A leading S or W negates. Degrees, minutes and seconds combine as 14 + 55/60 +
            // 6.2544/3600 = 14.9184.
            var dms = Location.Parse("S14° 55' 6.2544\" E150° 12' 6.1512\"");
            Assert.Equal(-14.9184, dms.Latitude, 4);
            Assert.Equal(150.2017, dms.Longitude, 4);

            // The hemisphere letter may also follow the numbers, and W negates the longitude.
            var trailing = Location.Parse("14 55 6.2544 S, 150 12 6.1512 W");
            Assert.Equal(-14.9184, trailing.Latitude, 4);
            Assert.Equal(-150.2017, trailing.Longitude, 4);

            // Degrees and decimal minutes: 22 + 5.6954/60 = 22.0949, read the same with or without
            // the minute marks; 150 + 11/60 = 150.1833.
            var decimalMinutes = Location.Parse("S22 05.6954' E150 11.0'");
            Assert.Equal(-22.0949, decimalMinutes.Latitude, 4);
            var withoutSymbols = Location.Parse("S22 05.6954 E150 11.0000");
            Assert.Equal(-22.0949, withoutSymbols.Latitude, 4);
            Assert.Equal(150.1833, withoutSymbols.Longitude, 4);

            // Packed degrees and minutes without separators: 22 + 5/60 = 22.0833 south, 150 +
            // 11/60 = 150.1833 east.
            var concatenated = Location.Parse("2205S15011E");
            Assert.Equal(-22.0833, concatenated.Latitude, 4);
            Assert.Equal(150.1833, concatenated.Longitude, 4);

            // Degrees and decimal minutes with a dot, on a machine whose decimal separator is a comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Two packed strings: 51 + 30/60 = 51.5, and the minus sign gives -(7.5/60) =
                // -0.125. The dot is read as the decimal point although de-DE uses a comma.
                var pair = Location.Parse("5130.00", "-00007.50");
                Assert.Equal(51.5, pair.Latitude, 6);
                Assert.Equal(-0.125, pair.Longitude, 6);
                // Decimal degrees after an S are negated, with the same culture in effect.
                Assert.Equal(-33.8688, PrecisionPoint.FromDMS("S33.8688 E151.2093").Y, 4);
            }
            finally { CultureInfo.CurrentCulture = culture; }

            // Text that cannot be parsed yields null, not an exception.
            Assert.Null(Location.Parse("nowhere"));
            // Latitude 91 is out of range, while the bounds -90 and 180 themselves are valid.
            Assert.False(new Location(91, 0).IsValid);
            Assert.True(Location.IsValidLocation(-90, 180));
        }

        [Fact]
        public void Location_FormatsAndSerialises()
        {
            // 100 feet is stored as 30.48 metres and reads back as 100 feet.
            var location = new Location(51.5, -0.125, new Distance(100, DistanceUnit.Feet));
            Assert.Equal(30.48f, location.AltitudeMetres, 3);
            Assert.Equal(100, location.AltitudeDistance.GetValue(DistanceUnit.Feet), 2);
            // Two decimals with altitude included, formatted with the current culture.
            Assert.Equal(string.Format("Lat(Y)={0:0.00}, Lon(X)={1:0.00}, Alt(Z)={2:0.00}", 51.5, -0.125, 30.48), location.ToString(2, true));

            var serializer = new XmlSerializer(typeof(Location));
            var text = new StringWriter();
            serializer.Serialize(text, location);
            // An XmlSerializer round trip keeps latitude, longitude and altitude.
            var back = (Location)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(51.5, back.Latitude);
            Assert.Equal(-0.125, back.Longitude);
            Assert.Equal(30.48f, back.AltitudeMetres, 3);

            // Conversion to serialisable pairs and back keeps the list order.
            var list = SerialisableLatitudeLongitude.ListFromLocationList(new List<Location> { location, new Location(1, 2) });
            Assert.Equal(new[] { 51.5, 1 }, list.Select(l => l.Latitude));
            var locations = SerialisableLatitudeLongitude.LocationListFromList(list);
            Assert.Equal(new[] { -0.125, 2 }, locations.Select(l => l.Longitude));
        }

        [Fact]
        public void Bearing_NormalisesAndNamesCompassPoints()
        {
            // 350 + 20 = 370 wraps to 10.
            Assert.Equal(10, (Bearing.FromDegrees(350) + Bearing.FromDegrees(20)).Degrees, 3);
            // -10 normalises to 350, and text is zero-padded to three digits.
            Assert.Equal("350", Bearing.FromDegrees(-10).ToString());
            Assert.Equal("005", Bearing.FromDegrees(5).ToString());
            Assert.Equal(180, Bearing.North.Reciprocal.Degrees, 3);
            Assert.Equal((float)Math.PI / 2, Bearing.East.Radians, 5);
            // 350 rounds to North and 130 to SouthEast.
            Assert.Equal(CompassPoint.North, Bearing.FromDegrees(350).GetCompassPoint());
            Assert.Equal(CompassPoint.SouthEast, Bearing.FromDegrees(130).GetCompassPoint());
            // The smallest angle between 350 and 10 crosses north: 20, not 340.
            Assert.Equal(20, Bearing.FromDegrees(350).SmallestBetween(Bearing.FromDegrees(10)).Degrees, 3);
            // The reciprocal of 10 is held as a raw -170, which is 190.
            Assert.Equal(10, Bearing.FromDegrees(10).Reciprocal.SmallestBetween(Bearing.FromDegrees(200)).Degrees, 3);
        }

        [Fact]
        public void CalculationService_MeasuresAndProjects()
        {
            var london = new Location(51.5074, -0.1278);
            var paris = new Location(48.8566, 2.3522);
            // Great-circle distances: London to Paris is about 343.5 km, and one degree of
            // latitude about 111.19 km.
            Assert.Equal(343.5, CalculationService.DistanceBetween(london, paris).GetValue(DistanceUnit.Kilometres), 0);
            Assert.Equal(111.19, CalculationService.DistanceBetween(new Location(0, 0), new Location(1, 0)).GetValue(DistanceUnit.Kilometres), 1);

            // 111.195 km east from the origin lands on longitude 1 at the equator, with the range
            // flag left false.
            var east = CalculationService.PointAtBearingFrom(new Location(0, 0), Bearing.East, new Distance(111.195f, DistanceUnit.Kilometres));
            Assert.Equal(0, east.Latitude, 4);
            Assert.Equal(1, east.Longitude, 3);
            Assert.False(CalculationService.tooBigRange);
            // Westward across the antimeridian the longitude wraps to the east side.
            var west = CalculationService.PointAtBearingFrom(new Location(0, -179.5), Bearing.West, new Distance(111.195f, DistanceUnit.Kilometres));
            Assert.Equal(179.5, west.Longitude, 3);
            Assert.Equal(179, CalculationService.PointAtBearingFrom(new System.Drawing.Point(0, -179), Bearing.West, 222).Y);

            // 30 minutes at 10 m/s is 18 km.
            var moved = CalculationService.LocationFromCurrent(30, new Speed(36, SpeedUnit.Kph), new Location(10, 10, 5f), Bearing.North);
            Assert.Equal(18, CalculationService.DistanceBetween(new Location(10, 10), moved).GetValue(DistanceUnit.Kilometres), 2);
            // Heading north raises latitude, and the altitude carries over unchanged.
            Assert.True(moved.Latitude > 10);
            Assert.Equal(5f, moved.AltitudeMetres);

            // From (0,0) to (0,1) the bearing is due east.
            Assert.Equal(90, CalculationService.GetBearing(0, 0, 0, 1).Degrees, 3);

            // A point 1.1 m off an eastward track is dropped on either side of it.
            foreach (var side in new[] { 1, -1 })
            {
                var track = new List<Location> { new Location(0, 0), new Location(0, 0.001), new Location(side * 0.00001, 0.002), new Location(0, 0.003) };
                // Either way, two of the four points remain.
                Assert.Equal(2, Location.Interpolate(track).Count);
            }
        }

        [Fact]
        public void Units_ConvertThroughTheirCanonicalValue()
        {
            // A statute mile is 1609.344 m and 1852 m is one nautical mile.
            Assert.Equal(1609.344f, new Distance(1, DistanceUnit.StatuteMiles).Metres, 2);
            Assert.Equal(1, new Distance(1852, DistanceUnit.Metres).GetValue(DistanceUnit.NauticalMiles), 4);
            // Flight level counts hundreds of feet: 10000 ft is level 100.
            Assert.Equal(100, new Distance(10000, DistanceUnit.Feet).GetValue(DistanceUnit.FlightLevel), 3);
            // MediumUnits is not a real length, so constructing a Distance with it throws.
            Assert.Throws<InvalidOperationException>(() => new Distance(1, DistanceUnit.MediumUnits));

            // One knot is 0.514444 m/s; a value given in m/s comes back unchanged.
            Assert.Equal(0.514444f, new Speed(1, SpeedUnit.Knots).MetresPerSecond, 5);
            Assert.Equal(10, new Speed(10, SpeedUnit.Mps).MetresPerSecond);

            // 2000 litres is 2 cubic metres, and 10 US gallons is 37.854 litres.
            Assert.Equal(2, new Volume(2000, VolumeUnit.Litres).MetersCubed, 4);
            Assert.Equal(37.854f, new Volume(10, VolumeUnit.USGallons).Litres, 2);
            // 100 litres convert to 81 kilograms, a factor of 0.81 per litre.
            Assert.Equal(81, Volume.FromLitres(100).GetValue(VolumeUnit.Kilograms), 3);
        }

        [Fact]
        public void EnumWrapper_HonoursExcludeOptionAndIgnoreFlags()
        {
            // With exclusion on, seven distance units remain, named "Type.Member", in this order.
            var userOptions = new EnumWrapper(typeof(DistanceUnit), true);
            Assert.Equal(new[] { "DistanceUnit.Centimetres", "DistanceUnit.Inches", "DistanceUnit.Feet", "DistanceUnit.Metres",
                "DistanceUnit.Kilometres", "DistanceUnit.StatuteMiles", "DistanceUnit.NauticalMiles" }, userOptions.Select(o => o.Name));
            var all = new EnumWrapper(typeof(SpeedUnit), false);
            // Without exclusion all seven speed units are listed, Mps flagged as excluded for
            // users.
            Assert.Equal(7, all.Count);
            Assert.True(all.Single(o => o.Value == (int)SpeedUnit.Mps).ExcludeForUsers);
            // With exclusion on only Kph, Mph and Knots remain.
            Assert.Equal(new[] { "SpeedUnit.Kph", "SpeedUnit.Mph", "SpeedUnit.Knots" }, new EnumWrapper(typeof(SpeedUnit), true).Select(o => o.Name));
            // A type that is not an enum is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new EnumWrapper(typeof(string), true));
        }

        [Fact]
        public void DeviceVersion_TestsRangesByFlag()
        {
            // Each range property tests the device type against a set of types, so Foresight
            // counts in both the Freedom and WinCE5 ranges, and AwarePlus only in Aware.
            var foresight = new DeviceVersion(DeviceType.Foresight);
            Assert.True(foresight.IsFreedomRange);
            Assert.True(foresight.IsWinCe5);
            Assert.False(foresight.IsAwareRange);
            var aware = new DeviceVersion(DeviceType.AwarePlus);
            Assert.True(aware.IsAwareRange);
            Assert.False(aware.IsWinCe5);
            Assert.Equal(DeviceType.AwarePlus, aware.DeviceType);
        }

        [Fact]
        public void PrecisionPoint_ReadsDmsStrings()
        {
            // Y holds latitude and X longitude. "5130N" gives 51 + 30/60 = 51.5, and "00007W"
            // gives -(7/60).
            var point = PrecisionPoint.FromDMS("5130N00007W");
            Assert.Equal(51.5, point.Y, 4);
            Assert.Equal(-7 / 60.0, point.X, 4);
            // Lower-case hemisphere letters work too, and s and w negate the decimal degrees.
            var lowerCase = PrecisionPoint.FromDMS("s33.8688 w151.2093");
            Assert.Equal(-33.8688, lowerCase.Y, 4);
            Assert.Equal(-151.2093, lowerCase.X, 4);
            // A point at (0,0) counts as empty.
            Assert.True(new PrecisionPoint(0, 0).IsEmpty);
        }
    }
}
