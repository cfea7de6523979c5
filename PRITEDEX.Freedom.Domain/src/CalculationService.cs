/*
 * Geometry helpers for two kinds of space: points on a sphere given as latitude/longitude in
 * degrees, and flat X/Y planes. The flat bearing helpers measure clockwise from +Y, and
 * PointInDirectionAtDistance moves along that same convention. The spherical path is
 * LocationFromCurrent → PointAtBearingFrom, which reports an over-long leg through the shared
 * static tooBigRange flag. A caller must read that flag straight after the call, because the next
 * call resets it. The remaining methods are standalone conversions, distances, bounds, rotations
 * and closest-point searches.
 */
using Garvelin.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace PRITEDEX.Freedom.Domain
{
    public static class CalculationService
    {
        /// <summary>
        /// Sphere radius in kilometres for the double-precision spherical maths: DistanceBetween
        /// multiplies by it and the Point overload divides by it.
        /// </summary>
        private const double R = 6371;

        private const float Rf = 6371; // Used by PointAtBearingFrom

        public static Location LocationFromCurrent(double minutes, Speed speed, Location startLocation, Bearing tracking)
        {
            // Speed times elapsed seconds gives metres; for example, 2 minutes at 10 m/s gives
            // 2*60*10 = 1200 m, passed on as a Distance in metres.
            var metresTravelled = (float) (minutes*60*speed.MetresPerSecond);
            return PointAtBearingFrom(startLocation, tracking, new Distance(metresTravelled, DistanceUnit.Metres));
        }

        public static double GetAngleFromPointToPointDegrees(double fromX, double fromY, double toX, double toY)
        {
            // Plain radians-to-degrees scaling of the result below, so the range is (0, 360]
            // measured clockwise from +Y.
            return GetAngleFromPointToPointRadians(fromX, fromY, toX, toY)*180.0/Math.PI;
        }

        public static double GetAngleFromPointToPointRadians(double fromX, double fromY, double toX, double toY)
        {
            // The vector runs from the target back to the start, and adding π/2 makes +Y read as
            // zero; for example, from (0,0) to (1,0) gives atan2(0,-1)+π/2 = 1.5π.
            double angle = Math.Atan2(fromY - toY, fromX - toX) + Math.PI*.5;
            // Wraps a negative angle into [0, 2π), since 1.5π + (0.5π - |a|) equals 2π + a; from
            // (0,0) to (1,1) gives -π/4, which becomes 1.75π.
            if (angle < 0.0)
                angle = Math.PI*1.5 + (Math.PI*.5 - Math.Abs(angle));
            // Mirrors the angle so it increases clockwise; the examples above end at 0.5π (due +X)
            // and 0.25π (towards +X,+Y), while a target straight up +Y comes out as 2π, not 0.
            angle = Math.PI*2 - angle;

            return angle;
        }
        public static float GetAngleFromPointToPointRadians(float fromX, float fromY, float toX, float toY)
        {
            // Same steps as the double overload, done in single precision.
            float angle = (float)Math.Atan2(fromY - toY, fromX - toX) + (float)(Math.PI * .5);
            if (angle < 0.0)
                angle = (float)(Math.PI * 1.5) + ((float)(Math.PI * .5) - Math.Abs(angle));
            angle = (float)(Math.PI * 2) - angle;

            return angle;
        }

        public static Bearing GetBearing(PrecisionPoint from, PrecisionPoint to)
        {
            // Flat-plane bearing between the two points; it uses the clockwise-from-+Y convention
            // and is not a great-circle bearing.
            return Bearing.FromDegrees((float)GetAngleFromPointToPointDegrees(from.X, from.Y, to.X, to.Y));
        }

        public static Bearing GetBearing(Location from, Location to)
        {
            return GetBearing(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        public static Bearing GetBearing(double lata, double lona, double latb, double lonb)
        {
            double lat1 = ToRadians(lata);
            double lat2 = ToRadians(latb);
            
            // Initial great-circle bearing: y and x are the east and north parts of the direction
            // of travel at the start point.
            double dLon = ToRadians(lonb - lona);
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);

            // Atan2 yields radians in (-π, π], so a westerly bearing comes out negative here; for
            // example, due west is -π/2.
            return ToBrng((float)Math.Atan2(y, x));
        }
        private static Bearing ToBrng(float radians)
        {
            return new Bearing(radians, BearingUnit.Radians);
        }

        public static float MilsToRadians(int mils)
        {
            // A full turn is 6400 mils here, so 1600 mils maps to π/2.
            return (float) (mils*(Math.PI/3200));
        }

        public static float MilsToDegrees(int mils)
        {
            return ToDegrees(MilsToRadians(mils));
        }

        public static double ToDegrees(double radians)
        {
            return radians*(180.0/Math.PI);
        }
        public static float ToDegrees(float radians)
        {
            return radians * (180.0f / (float)Math.PI);
        }

        public static double ToRadians(double degrees)
        {
            return degrees*(Math.PI/180.0);
        }
        public static float ToRadians(float degrees)
        {
            return degrees * ((float)Math.PI / 180.0f);
        }

        [Obsolete("Do not pass unitless measurements")]
        public static Location PointAtBearingFrom(Location startPoint, float brng, Distance distance)
        {
            return PointAtBearingFrom(startPoint, new Bearing(brng, BearingUnit.Degrees), distance);
        }

        //GLOBAL VAR
        public static bool tooBigRange = false;

        public static Location PointAtBearingFrom(Location startPoint, Bearing brng, Distance distance)
        {
            // The flag is shared by all callers and cleared on every call, so it only describes
            // the latest call of this overload.
            tooBigRange = false;
            double lat1 = ToRadians(startPoint.Latitude);
            double lon1 = ToRadians(startPoint.Longitude);

            float brngRad = brng.Radians;

            float tgtDistanceKm = distance.GetValue(DistanceUnit.Kilometres);

            // Angular distance in radians along the sphere; 1 radian is Rf kilometres.
            float d = tgtDistanceKm/Rf;

            // Set when the leg is longer than one radius; for example, 7000 km gives d ≈ 1.099,
            // while 6000 km leaves the flag false. The point is still computed.
            if (d>1)
                tooBigRange = true;

            double sinD = Math.Sin(d);
            double cosD = Math.Cos(d);
            double sinlat1 = Math.Sin(lat1);
            double cosLat1 = Math.Cos(lat1);

            // Spherical destination formula: the new latitude comes from the start latitude, the
            // angular distance and the bearing.
            double lat2 = Math.Asin(sinlat1 * cosD + cosLat1 * sinD * Math.Cos(brngRad));
            // The longitude change is found with Atan2, so it keeps the right quadrant for any
            // bearing.
            double lon2 = lon1 + Math.Atan2(Math.Sin(brngRad) * sinD * cosLat1, cosD - sinlat1 * Math.Sin(lat2));
            // Shifts by π, wraps at 2π (also when negative) and shifts back. For example, a raw
            // 190° comes out as -170° and a raw -190° as 170°.
            lon2 = ((lon2 + Math.PI) % (Math.PI*2) + Math.PI*2) % (Math.PI*2) - Math.PI;

            // Altitude is carried over unchanged; only latitude and longitude move.
            return new Location(ToDegrees(lat2), ToDegrees(lon2), startPoint.AltitudeMetres);
        }

        public static Point PointAtBearingFrom(Point startPoint, Bearing brng, int distance)
        {
            // X is read as latitude and Y as longitude, both in degrees, and the result keeps that
            // order.
            double lat1 = ToRadians(startPoint.X);
            double lon1 = ToRadians(startPoint.Y);

            double brngRad = brng.Radians;

            // The distance is divided by the kilometre radius, so it is taken as whole kilometres.
            double d = distance / R;

            double sinD = Math.Sin(d);
            double cosD = Math.Cos(d);
            double sinlat1 = Math.Sin(lat1);
            double cosLat1 = Math.Cos(lat1);

            double lat2 = Math.Asin(sinlat1 * cosD + cosLat1 * sinD * Math.Cos(brngRad));
            double lon2 = lon1 + Math.Atan2(Math.Sin(brngRad) * sinD * cosLat1, cosD - sinlat1 * Math.Sin(lat2));
            lon2 = ((lon2 + Math.PI) % (Math.PI * 2) + Math.PI * 2) % (Math.PI * 2) - Math.PI;

            // Both coordinates are rounded to whole degrees. Unlike the Location overload, this
            // one leaves tooBigRange untouched.
            return new Point((int)Math.Round(ToDegrees(lat2)), (int)Math.Round(ToDegrees(lon2)));
        }

        // Returns distance in KM
        public static Distance DistanceBetween(Location from, Location to)
        {
            //A Simpler Way to Calculate the Distance between two Points

            double dLat = ToRadians(to.Latitude - from.Latitude);
            // The sign of dLon does not matter, because it is only used inside a squared sine.
            double dLon = ToRadians(from.Longitude - to.Longitude);
            // Haversine term a; it is 0 for identical points and 1 for points at opposite ends of
            // the sphere.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                        Math.Cos(ToRadians(from.Latitude)) * Math.Cos(ToRadians(to.Latitude)) *
                        Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            // Central angle times the kilometre radius; for example, one degree of latitude gives
            // about 111.19 km.
            double d = R * c;

            return new Distance((float)d, DistanceUnit.Kilometres);
        }

        // Returns distance in whatever units the points are in (e.g. MGRS Metres)
        public static double DistanceBetween(double ax, double ay, double bx, double by)
        {
            // Plain Euclidean distance with no unit conversion.
            return Math.Sqrt(((bx - ax) * (bx - ax)) + ((by - ay) * (by - ay)));
        }

        // Returns distance in whatever units the points are in (e.g. MGRS Metres)
        public static float DistanceBetween(float ax, float ay, float bx, float by)
        {
            return (float)Math.Sqrt(((bx - ax) * (bx - ax)) + ((by - ay) * (by - ay)));
        }

        public static PointF MiddleOfLine(float ax, float ay, float bx, float by)
        {
            return new PointF((ax + bx) / 2f, (ay + by) / 2f);
        }

        public static PrecisionPoint PointInDirectionAtDistance(PrecisionPoint start, Bearing bearing, double distance)
        {
            // Distance must be same unit as pointA

            var radians = bearing.Radians;

            // Sine feeds X and cosine feeds Y, so 0 moves along +Y and 90° along +X. For example,
            // (1,1) at 90° and distance 5 gives about (6,1).
            var betweenX = distance * Math.Sin(radians);
            var betweenY = distance * Math.Cos(radians);

            return new PrecisionPoint(start.X + betweenX, start.Y + betweenY);
        }

        public static PointF PointInDirectionAtDistance(PointF start, Bearing bearing, float distance)
        {
            var radians = bearing.Radians;

            var betweenX = distance * (float)Math.Sin(radians);
            var betweenY = distance * (float)Math.Cos(radians);

            return new PointF(start.X + betweenX, start.Y + betweenY);
        }

        public static Point PointInDirectionAtDistance(Point start, Bearing bearing, float distance)
        {
            var location = PointInDirectionAtDistance(new PointF(start.X, start.Y), bearing, distance);
            // Rounded to the nearest whole coordinate after moving in floating point.
            return new Point((int)Math.Round(location.X), (int)Math.Round(location.Y));
        }

        /// <summary>
        /// No. No, I don't want to use feet and inches...
        /// </summary>
        [Obsolete("Measurements should not be passed around without units: Use Distance or Altitude")]
        public static double MetresToFeet(double meters)
        {
            // MetresToFeet and FeetToMeters use the same factor in opposite directions, so a round
            // trip returns the input up to floating-point error.
            return meters*3.2808399;
        }

        /// <summary>
        /// No. No, I really want to use feet and inches...
        /// </summary>
        [Obsolete("Measurements should not be passed around without units: Use Distance or Altitude")]
        public static double FeetToMeters(double feet)
        {
            return feet / 3.2808399;
        }

        public static void GetBounds(IList<PointF> points, out float left, out float right, out float top, out float bottom)
        {
            // An empty list gives zero for all four outputs instead of throwing.
            if (points.Count > 0)
            {
                right = left = points[0].X;
                // Y grows upwards here: top collects the largest Y and bottom the smallest.
                bottom = top = points[0].Y;
                for (var i = 1; i < points.Count; i++)
                {
                    var point = points[i];

                    if (point.X < left)
                        left = point.X;
                    if (point.X > right)
                        right = point.X;
                    if (point.Y > top)
                        top = point.Y;
                    if (point.Y < bottom)
                        bottom = point.Y;
                }
            }
            else
                right = bottom = left = top = 0;
        }

        public static double Gradient(PrecisionPoint p0, PrecisionPoint p1)
        {
            // If both X values are equal, IEEE division gives ±Infinity, or NaN when the points
            // coincide.
            return (p1.Y - p0.Y) / (p1.X - p0.X);
        }

        public static double PerpendicularGradient(PrecisionPoint p0, PrecisionPoint p1)
        {
            // Negative reciprocal: a horizontal segment with gradient 0 gives -Infinity, and a
            // vertical one gives -0.
            return -1 / Gradient(p0, p1);
        }

        public static void Rotate2DImageCoordinate(ref float x, ref float y, float xCentre, float yCentre, float angleInDegree) // 2D image and NOT the WPF coordinate.
        {
            var angleInRadian = angleInDegree * Math.PI / 180.0;
            // Standard rotation about the centre; for example, (1,0) turned 90° about (0,0) comes
            // out at about (0,1). The result is written back through both refs.
            var resultX = (x - xCentre) * Math.Cos(angleInRadian) - (y - yCentre) * Math.Sin(angleInRadian) + xCentre;
            var resultY = (x - xCentre) * Math.Sin(angleInRadian) + (y - yCentre) * Math.Cos(angleInRadian) + yCentre;
            x = (float)resultX;
            y = (float)resultY;
        }

        public static PointF GetClosestPointFromRect(PointF p, RectangleF rect)
        {
            // http://stackoverflow.com/a/18995891/1571668

            var ul = rect.Location;
            var ur = new PointF(rect.X + rect.Width, rect.Y);
            var ll = new PointF(rect.X, rect.Y + rect.Height);
            
            // rect.Y is the smaller edge and rect.Y + Height the larger. When p lies within the X
            // span, only Y needs clamping.
            if (p.X >= ul.X && p.X <= ur.X)
            {
                if (p.Y >= ul.Y && p.Y <= ll.Y)
                    return p;
                if (p.Y > ll.Y)
                    return new PointF(p.X, ll.Y);
                if (p.Y < ul.Y)
                    return new PointF(p.X, ul.Y);
            }
            else
            {
                // Within the Y span but outside the X span, only X is clamped to the nearer side.
                if (p.Y >= ul.Y && p.Y <= ll.Y)
                {
                    if (p.X < ul.X)
                        return new PointF(ul.X, p.Y);
                    if (p.X > ur.X)
                        return new PointF(ur.X, p.Y);
                }
            }

            // Only reached when p is outside both spans, so the answer is the nearest corner; for
            // example, a rectangle at (0,0) of size 10×5 with p = (12,7) gives (10,5).
            float px, py;
            if (p.X < ul.X) px = ul.X;
            else if (p.X > ur.X) px = ur.X;
            else throw new InvalidOperationException("Cannot happen");
            if (p.Y < ul.Y) py = ul.Y;
            else if (p.Y > ll.Y) py = ll.Y;
            else throw new InvalidOperationException("Cannot happen");

            return new PointF(px, py);
        }

        public static double ShortestDistanceToLineFromPoint(PointF pt, PointF p1, PointF p2, out PointF closest)
        {
            // http://stackoverflow.com/a/1501725/1571668
            
            var dx = p2.X - p1.X;
            var dy = p2.Y - p1.Y;

            if ((dx == 0) && (dy == 0))
            {
                // It's a point not a line segment.
                closest = p1;
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }

            // Calculate the t that minimizes the distance.
            var t = ((pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy) / (dx * dx + dy * dy);

            // See if this represents one of the segment's
            // end points or a point in the middle.
            if (t < 0)
            {
                closest = new PointF(p1.X, p1.Y);
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
            }
            else if (t > 1)
            {
                closest = new PointF(p2.X, p2.Y);
                dx = pt.X - p2.X;
                dy = pt.Y - p2.Y;
            }
            else
            {
                // The projection lies inside the segment; for example, (0,0)-(10,0) with pt (4,3)
                // gives t = 0.4, so closest is (4,0) and the distance is 3.
                closest = new PointF((p1.X + t * dx), (p1.Y + t * dy));
                dx = pt.X - closest.X;
                dy = pt.Y - closest.Y;
            }

            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static PointF RotatePoint(PointF pointToRotate, PointF centerPoint, double angleRadians)
        {
            // Same rotation as Rotate2DImageCoordinate, but it takes radians and returns a new
            // point rather than changing the input in place.
            var cosTheta = Math.Cos(angleRadians);
            var sinTheta = Math.Sin(angleRadians);
            return new PointF
                   (
                       (float)
                           (
                               cosTheta * (pointToRotate.X - centerPoint.X) -
                               sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X
                           ),
                       (float)
                           (
                               sinTheta * (pointToRotate.X - centerPoint.X) +
                               cosTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.Y
                           )
                   );
        }
    }
}
