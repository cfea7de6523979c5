/*
 * A segment between two fixed points, giving its slope and the angle from either end to the other.
 * A vertical segment gives an infinite or NaN Gradient from float division.
 */
using System;
using System.Drawing;

namespace Garvelin.iOS.Common
{
	public class Line
	{
		private PointF _a;

		private PointF _b;

		public Line (PointF a, PointF b)
		{
			this._a = a;
			this._b = b;
		}

		public float Gradient
		{
			get
			{
				return (this._b.Y - this._a.Y) / (this._b.X - this._a.X);
			}
		}

		/// <summary>
		/// Radians, offset by a quarter turn; for example, a=(0,0) and b=(0,1) give atan2(-1,0)+π/2
		/// = 0.
		/// </summary>
		public static float GetAngleFromPointToPoint (float xa, float ya, float xb, float yb)
		{
			return (float)Math.Atan2(ya - yb, xa - xb) + (float)(Math.PI / 2);
		}

		public float AToBAngle
		{
			get
			{
				return Line.GetAngleFromPointToPoint(this._a.X, this._a.Y, this._b.X, this._b.Y);
			}
		}

		public float BToAAngle
		{
			get
			{
				return Line.GetAngleFromPointToPoint(this._b.X, this._b.Y, this._a.X, this._a.Y);
			}
		}
	}
}
