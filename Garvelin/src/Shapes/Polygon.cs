/*
 * Holds a polygon as an ordered list of vertices, with the last vertex joined back to the first,
 * and answers geometric questions about it. Point containment uses an even-odd ray crossing test.
 * Line tests combine that test with segment-against-edge intersection. Polygon overlap uses a
 * separating-axis projection over every edge of both shapes. A static helper reports which side of
 * the boundary the interior lies on, judged at the leftmost vertex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelin.Shapes
{
    /// <summary>
    /// Polygon helper class.
    /// Can test if lines or points are contained inside the polygon
    /// Can test if polygons intersect
    /// </summary>
    public class Polygon
    {
        private List<PointF> _points;
        public Polygon()
        {
            _points = new List<PointF>();
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes to that list change this polygon too.
        /// </summary>
        public Polygon(List<PointF> points)
        {
            _points = points;
        }

        /// <summary>
        /// The params array is copied into a new list, so edits to the array afterwards do not
        /// reach the polygon.
        /// </summary>
        public Polygon(params PointF[] points) : this(new List<PointF>(points)) { }

        public List<PointF> Points { get { return _points; } set { _points = value; } }

        public void Add(PointF pt) { _points.Add(pt); }

        public PointF this[int index]
        {
            get => _points[index];
        }

        /// <summary>
        /// True when any line point is inside the polygon or any segment of the line crosses an
        /// edge. A line lying wholly inside the polygon is caught by the first test alone.
        /// </summary>
        public bool IntersectsOrContainsLine(IList<PointF> linePoints)
        {
            return ContainsPoint(linePoints) || IntersectsLine(linePoints);
        }

        public bool IntersectsLine(IList<PointF> linePoints)
        {
            // Each pair of consecutive points is one segment, so a line with fewer than two points
            // has none and the method returns false.
            for (int i = 1; i < linePoints.Count; i++)
            {
                // Line intersect points
                PointF endA = linePoints[i - 1];
                PointF endB = linePoints[i];
                // j runs one past the last vertex and wraps to the first, so the closing edge is
                // tested too.
                for (int j = 1; j <= _points.Count; j++)
                {
                    PointF startA = Points[j - 1];
                    PointF startB = Points[j % _points.Count];
                    // Endpoints count as hits because the parameter checks in LinesIntersect are
                    // inclusive. With an empty polygon the inner loop never runs.
                    if (LinesIntersect(startA.X, startA.Y, startB.X, startB.Y, endA.X, endA.Y, endB.X, endB.Y))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool ContainsPoint(IList<PointF> pts)
        {
            // Returns on the first point found inside, so an empty list gives false.
            for (int i = 0; i < pts.Count; i++)
            {
                if (ContainsPoint(pts[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether this polygon contains the specified PointF.
        /// </summary>
        public bool ContainsPoint(PointF pt)
        {
            int vertexCount = _points.Count;
            float testX = pt.X;
            float testY = pt.Y;
            bool result = false;
            int i = 0;
            // j trails i by one vertex and starts at the last one, so the pair (j, i) walks every
            // edge including the closing edge.
            int j = vertexCount - 1;
            while (i < vertexCount)
            {
                // Only edges that straddle the horizontal line through the point can be crossed.
                // The strict comparison counts a vertex lying exactly on that line for just one of
                // its two edges. This keeps horizontal edges out of the division below.
                if ((_points[i].Y > testY) != (_points[j].Y > testY))
                {
                    // Computes the X where the edge meets that horizontal line. If the point lies
                    // to its left, a ray cast in +X crosses the edge. An odd number of crossings
                    // means inside. For the square (0,0),(2,0),(2,2),(0,2) and point (1,1), only
                    // the edges at x=2 and x=0 straddle y=1, and only x=2 is right of 1, giving
                    // one crossing and true.
                    if (testX < (_points[j].X - _points[i].X) * (testY - _points[i].Y) / (_points[j].Y - _points[i].Y) + _points[i].X)
                    {
                        result = !result;
                    }
                }
                j = i++;
            }
            return result;
        }

        /// <summary>
        /// Checks for line intersections
        /// http://stackoverflow.com/questions/4977491/determining-if-two-line-segments-intersect
        /// </summary>
        private static bool LinesIntersect(float p0_x, float p0_y, float p1_x, float p1_y,
            float p2_x, float p2_y, float p3_x, float p3_y)
        {
            // Find intersect point, then check if its on both segments
            // P0 + (P1 - P0) * t = P2 + (P3 - P2) * u
            float s1_x = p1_x - p0_x;
            float s1_y = p1_y - p0_y;
            float s2_x = p3_x - p2_x;
            float s2_y = p3_y - p2_y;

            // s is the fraction along the second segment and t the fraction along the first. Both
            // must fall in [0,1] for the crossing to lie on both segments. For (0,0)-(2,0) against
            // (1,-1)-(1,1), the denominator is 4 and s = t = 0.5.
            float s = (-s1_y * (p0_x - p2_x) + s1_x * (p0_y - p2_y)) / (-s2_x * s1_y + s1_x * s2_y);
            float t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / (-s2_x * s1_y + s1_x * s2_y);
            return (s >= 0 && s <= 1 && t >= 0 && t <= 1);
        }

        /// <summary>
        /// Checks when the line intersect
        /// http://stackoverflow.com/questions/4977491/determining-if-two-line-segments-intersect
        /// </summary>
        private static bool LinesIntersect(float p0_x, float p0_y, float p1_x, float p1_y,
            float p2_x, float p2_y, float p3_x, float p3_y, out float i_x, out float i_y)
        {
            // find intersect point, then check if its on both segments
            // P0 + (P1 - P0) * t = P2 + (P3 - P2) * u
            float s1_x = p1_x - p0_x;
            float s1_y = p1_y - p0_y;
            float s2_x = p3_x - p2_x;
            float s2_y = p3_y - p2_y;

            float s = (-s1_y * (p0_x - p2_x) + s1_x * (p0_y - p2_y)) / (-s2_x * s1_y + s1_x * s2_y);
            float t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / (-s2_x * s1_y + s1_x * s2_y);
            if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
            {
                // Collision detected
                i_x = p0_x + (t * s1_x);
                i_y = p0_y + (t * s1_y);
                return true;
            }

            i_x = i_y = 0;
            return false; // No collision
        }

        public enum EdgeLabel
        {
            Left = 0,
            Right = 1,
        }

        /// <summary>
        /// Picks the leftmost vertex, which is always on the convex hull, and compares the
        /// compass-style angles of its two neighbours, measured clockwise from +Y. For
        /// (0,0),(1,0),(1,1),(0,1), index 0 gives next angle π/2 and previous angle 0. The
        /// difference of -π/2 yields Left.
        /// </summary>
        public static EdgeLabel FindInsideEdgeDirection(PointF[] points)
        {
            int index = FindSmallestXIndex(points);
            var pointCur = points[index];
            var nextPointVector = index == points.Length - 1 ? points[0] : points[index + 1];
            var prevPointVector = index == 0 ? points[points.Length - 1] : points[index - 1];

            var nextPoint = new PointF(nextPointVector.X - pointCur.X, nextPointVector.Y - pointCur.Y);
            var prevPoint = new PointF(prevPointVector.X - pointCur.X, prevPointVector.Y - pointCur.Y);

            var nextAngle = (Math.PI / 2) - Math.Atan2(nextPoint.Y, nextPoint.X);
            var prevAngle = (Math.PI / 2) - Math.Atan2(prevPoint.Y, prevPoint.X);

            // +/- angle conversion
            if (nextAngle < 0)
            {
                nextAngle = nextAngle + (Math.PI * 2);
            }
            if (prevAngle < 0)
            {
                prevAngle = prevAngle + (Math.PI * 2);
            }

            double prevRelAngle = prevAngle - nextAngle;
            return prevRelAngle >= 0 ? EdgeLabel.Right : EdgeLabel.Left;
        }

        private static double RadiansToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }

        private static int FindSmallestXIndex(PointF[] points)
        {
            float smallestX = points[0].X;
            int index = 0;
            for (int i = 1; i < points.Length; i++)
            {
                // Strict less-than keeps the first index when several vertices share the smallest
                // X.
                if (points[i].X < smallestX)
                {
                    smallestX = points[i].X;
                    index = i;
                }
            }
            return index;
        }


        /// <summary>
        /// Based upon
        /// http://www.metanetsoftware.com/technique/tutorialA.html
        /// </summary>
        public bool IntersectsWith(Polygon p)
        {
            return DoPolygonsIntersect(this, p);
        }

        /// <summary>
        /// Based upon
        /// http://www.metanetsoftware.com/technique/tutorialA.html
        /// </summary>
        public static bool DoPolygonsIntersect(Polygon a, Polygon b)
        {
            return DoPolygonsIntersect(a.Points, b.Points);
        }

        public static bool DoPolygonsIntersect(IList<PointF> polygonA, IList<PointF> polygonB)
        {
            bool response = true;

            // Tests the normal of each edge of A, then each edge of B. If the projections are
            // separated on any one of them, the shapes do not overlap. If no axis separates them,
            // the result stays true.
            for (int edgeIdx = 0; edgeIdx < polygonA.Count + polygonB.Count; edgeIdx++)
            {
                PointF edge = edgeIdx < polygonA.Count
                              ? GetEdge(polygonA, edgeIdx)
                              : GetEdge(polygonB, edgeIdx - polygonA.Count);

                var axis = new PointF(-edge.Y, edge.X);

                // normalize the vector 
                float length = (float)Math.Sqrt(Math.Pow(axis.X, 2) + Math.Pow(axis.Y, 2));
                axis.X = axis.X / length;
                axis.Y = axis.Y / length;

                // project polygon onto axis
                float aMinimum = 0;
                float aMaximum = 0;
                float bMinimum = 0;
                float bMaximum = 0;
                DoProjectPolygon(axis, polygonA, ref aMinimum, ref aMaximum);
                DoProjectPolygon(axis, polygonB, ref bMinimum, ref bMaximum);

                // Gap between the two projected intervals. For A on [0,1] and B on [2,3] it is 2-1
                // = 1, which separates them. Touching intervals give 0 and still count as
                // intersecting.
                float intervalDistance = (aMinimum < bMinimum)
                                            ? bMinimum - aMaximum
                                            : aMinimum - bMaximum;

                if (intervalDistance > 0)
                {
                    response = false;
                    break;
                }
            }

            return response;
        }

        private static void DoProjectPolygon(PointF axis, IList<PointF> polygon, ref float minimum, ref float maximum)
        {
            // project the first point into values
            float funcValue = (axis.X * polygon[0].X) + (axis.Y * polygon[0].Y);

            minimum = funcValue;
            maximum = funcValue;

            // project over the remaining points 
            for (int idx = 0; idx < polygon.Count; idx++)
            {
                funcValue = (polygon[idx].X * axis.X) + (polygon[idx].Y * axis.Y);

                if (funcValue < minimum)
                {
                    minimum = funcValue;
                }
                else if (funcValue > maximum)
                {
                    maximum = funcValue;
                }
            }
        }

        /// <summary>
        /// Returns the edge vector from vertex index to the next one, wrapping the last vertex back
        /// to index 0.
        /// </summary>
        private static PointF GetEdge(IList<PointF> polygon, int index)
        {
            PointF p1 = polygon[index];
            var idxp2 = index == (polygon.Count - 1) ? 0 : index + 1;
            PointF p2 = polygon[idxp2];

            return new PointF(p2.X - p1.X, p2.Y - p1.Y);
        }
    }
}
