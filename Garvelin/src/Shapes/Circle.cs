/*
 * Circle and Triangle geometry helpers built on PointF. Circle derives its size measures from a
 * centre and radius, and approximates itself as a Polygon of evenly spaced points. Triangle stores
 * its corners with a fixed winding and tests point containment with barycentric coordinates. It
 * also offers a static routine that intersects two lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Garvelin.Shapes
{
	public class Circle
	{
		private readonly PointF _centrePoint;
		private readonly float _radius;

		public Circle(PointF centrePoint, float radius)
		{
			_centrePoint = centrePoint;
			_radius = radius;
		}

		/// <summary>
		/// The circle with segment ab as its diameter; for example, (0,0) and (6,8) give centre
		/// (3,4) and radius 5.
		/// </summary>
		public static Circle BetweenPoints (PointF a, PointF b)
		{
			PointF midPoint = new PointF ((a.X + b.X) / 2, (a.Y + b.Y) / 2);
			float dist = (float)Math.Sqrt ((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
			return new Circle (midPoint, dist / 2);
		}

		public PointF CentrePoint {
			get { return _centrePoint; }
		}

		public float Radius {
			get { return _radius; }
		}

		public float Diameter {
			get { return _radius * 2; }
		}

		public float Circumference {
			get { return Diameter * (float)Math.PI; }
		}

		public float Area {
			get { return (float)Math.PI * _radius * _radius; }
		}

		/// <summary>
		/// Angles are measured from +Y towards +X, starting at (cx, cy+r). With 4 points, the
		/// polygon is (cx,cy+r), (cx+r,cy), (cx,cy-r), (cx-r,cy). Zero points give an empty
		/// polygon.
		/// </summary>
		public Polygon ToPolygon (int numberOfPoints)
		{
			float angleStep = 360f / numberOfPoints;

			List<PointF> ps = new List<PointF>(numberOfPoints);

			float angle = 0;

			for (int i = 0; i < numberOfPoints; i++)
			{
				ps.Add(GetOffsetPoint(_centrePoint, ToRadians(angle), _radius));

				angle += angleStep;
			}

			return new Polygon(ps);
		}

		private static PointF GetOffsetPoint(PointF start, float angleRadians, float distance)
		{
			float xOffset = distance * (float)Math.Sin(angleRadians);
			float yOffset = distance * (float)Math.Cos(angleRadians);

			return new PointF(start.X + xOffset, start.Y + yOffset);
		}

		public override string ToString()
		{
			return string.Format("[Circle: CentrePoint={0}, Radius={1}, Diameter={2}, Circumference={3}, Area={4}]", CentrePoint, Radius, Diameter, Circumference, Area);
		}

		public static float ToRadians(float degrees)
		{
			return degrees * (float)(Math.PI/180);
		}
	}


	public class Triangle
	{
		public readonly PointF[] _points = new PointF[3];

		/// <summary>
		/// Keeps a first. If the cross product of (b-a) and (c-a) is not positive, which includes
		/// collinear points, b and c are swapped so that every triangle has the same winding.
		/// </summary>
		public Triangle(PointF a, PointF b, PointF c)
		{
			bool isClockWise = IsClockwise(a, b, c);

			_points[0] = new PointF(a.X, a.Y);
			_points[1] = new PointF(isClockWise ? b.X : c.X, isClockWise ? b.Y : c.Y);
			_points[2] = new PointF(isClockWise ? c.X : b.X, isClockWise ? c.Y : b.Y);
		}

		/// <summary>
		/// Uses barycentric weights, where u is the weight along corner 2 and v along corner 1. The
		/// comparisons are strict, so points on an edge or a corner count as outside. For example,
		/// corners (0,0), (1,0), (0,1) and the point (0.25,0.25) give u=v=0.25, which is inside.
		/// </summary>
		public bool IsInside(PointF point)
		{
			float v0x = point.X - _points[0].X;
			float v0y = point.Y - _points[0].Y;

			float v1x = _points[1].X - _points[0].X;
			float v1y = _points[1].Y - _points[0].Y;

			float v2x = _points[2].X - _points[0].X;
			float v2y = _points[2].Y - _points[0].Y;

			float dot00 = v2x * v2x + v2y * v2y;
			float dot01 = v2x * v1x + v2y * v1y;
			float dot02 = v2x * v0x + v2y * v0y;
			float dot11 = v1x * v1x + v1y * v1y;
			float dot12 = v1x * v0x + v1y * v0y;

			float invDenom = 1 / ((dot00 * dot11) - (dot01 * dot01));

			float u = ((dot11 * dot02) - (dot01 * dot12)) * invDenom;
			float v = ((dot00 * dot12) - (dot01 * dot02)) * invDenom;

			return (u > 0) && (v > 0) && (u + v < 1);
		}

		private static bool IsClockwise(PointF a, PointF b, PointF c)
		{
			// returns true if the path from a through b to c is in a clockwise direction

			return (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y) > 0;
		}

		/// <summary>
		/// Treats both inputs as infinite lines P + t*d. It returns false, with zeroed outputs,
		/// when the cross product of the directions is below 0.01. The positions are 0 at each
		/// start and 1 at each end, and values outside 0..1 still return true. For example,
		/// (0,0)-(2,0) against (1,-1)-(1,1) gives 0.5 and 0.5 at the point (1,0).
		/// </summary>
		public static bool LineIntersect (out PointF IntersectPoint, PointF L1StartPoint, PointF L1EndPoint, PointF L2StartPoint, PointF L2EndPoint, out double L1IntersectPos, out double L2IntersectPos)
		{
			IntersectPoint = new PointF ();

			float ax1;
			float ay1;

			float dx2 = L2EndPoint.X - L2StartPoint.X;
			float dy2 = L2EndPoint.Y - L2StartPoint.Y;

			float dx1 = L1EndPoint.X - L1StartPoint.X;
			float dy1 = L1EndPoint.Y - L1StartPoint.Y;

			float denominator = (dx1 * dy2) - (dy1 * dx2);

			L1IntersectPos = 0;
			L2IntersectPos = 0;

			if (Math.Abs(denominator) < 0.01)
				return false;

			ax1 = L1StartPoint.X - L2StartPoint.X;    // x offset
			ay1 = L1StartPoint.Y - L2StartPoint.Y;    // y offset

			float iLine1Intersect = (ay1 * dx2 - ax1 * dy2) / denominator;
			float iLine2Intersect = (ay1 * dx1 - ax1 * dy1) / denominator;

			L1IntersectPos = iLine1Intersect;
			L2IntersectPos = iLine2Intersect;

			IntersectPoint.X = L1StartPoint.X + iLine1Intersect * dx1;
			IntersectPoint.Y = L1StartPoint.Y + iLine1Intersect * dy1;

			return true;
		}

		/// <summary>
		/// Returns the internal array itself, so writing to it changes the triangle.
		/// </summary>
		public PointF[] Points
		{
			get { return this._points; }
		}
	}
}
