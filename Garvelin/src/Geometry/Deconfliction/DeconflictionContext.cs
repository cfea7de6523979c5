/*
 * Groups overlapping items so that they can be shown as stacks. DeconflictionContext keeps items
 * in insertion order, and DeconflictByStacking walks them once. Each item joins the first existing
 * group whose probe box intersects the item's shape, or else starts a new group. Each
 * DeconflictionGroup tracks a bounding box over all its items' shapes, which widens as items join.
 * The probe box is a fixed object-sized rectangle centred on that bounding box, so the grouping
 * depends on item order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelin.Shapes;

namespace Garvelin.Geometry.Deconfliction
{
	/// <summary>
	/// The width and height are the size of a single object, and every group uses them as its probe
	/// box size.
	/// </summary>
	public class DeconflictionContext<T> : IEnumerable<T> where T : IDeconflictable
	{
		private readonly IList<T> _items;
		private readonly float _objectWidth;
		private readonly float _objectHeight;

		public DeconflictionContext (float objectWidth, float objectHeight)
		{
			_items = new List<T> ();
			_objectWidth = objectWidth;
			_objectHeight = objectHeight;
		}

		public void AddItem (T item)
		{
			_items.Add (item);
		}

		public void Remove (T item)
		{
			_items.Remove (item);
		}

		public void Clear ()
		{
			_items.Clear ();
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public IEnumerator<T> GetEnumerator ()
		{
			return _items.GetEnumerator ();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return _items.GetEnumerator ();
		}

		public IList<DeconflictionGroup<T>> DeconflictByStacking ()
		{
			// Count / 3 only sets the starting capacity, not a limit on the number of groups.
			List<DeconflictionGroup<T>> groups = new List<DeconflictionGroup<T>> (_items.Count / 3);

			if (_items.Count == 0)
				return groups;

			groups.Add (new DeconflictionGroup<T> (_objectWidth, _objectHeight, _items [0]));

			for (int i = 1; i < _items.Count; i++)
			{
				T item = _items [i];

				bool added = false;
				// First fit: when several groups match, the earliest one wins, and groups are
				// never merged with each other.
				for (int j = 0; j < groups.Count; j++)
				{
					DeconflictionGroup<T> existingGroup = groups [j];

					if (existingGroup.Contains (item.Shape))
					{
						existingGroup.AddItem (item);
						added = true;
						break;
					}
				}

				if (!added)
				{
					groups.Add (new DeconflictionGroup<T> (_objectWidth, _objectHeight, item));
				}
			}

			return groups;
		}
	}

	public class DeconflictionGroup<T> where T : IDeconflictable
	{
		private readonly IList<T> _items;

		private readonly float _objectWidth;
		private readonly float _objectHeight;

		internal DeconflictionGroup (float width, float height, T initialItem) : this(width, height)
		{
			AddItem (initialItem);
		}

		internal DeconflictionGroup (float width, float height)
		{
			_items = new List<T> (1);
			_objectWidth = width;
			_objectHeight = height;
		}

		public IList<T> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// The bounds start at opposite extremes, so the first AddItem sets all four from that
		/// item's shape.
		/// </summary>
		float _minX = float.MaxValue;
		float _maxX = float.MinValue;
		float _minY = float.MaxValue;
		float _maxY = float.MinValue;

		private Polygon ToPolygon ()
		{
			return new Polygon (new PointF[]
			{
				new PointF(_minX, _minY),
				new PointF(_minX, _maxY),
				new PointF(_maxX, _maxY),
				new PointF(_maxX, _minY)
			});
		}

		/// <summary>
		/// Builds a box of the given size centred on the group's bounds. For example, bounds x
		/// 0..10 and y 0..4 with a 2x2 size give the box (4,1)-(6,3).
		/// </summary>
		private Polygon ToSmallPolygon (float width, float height)
		{
			float groupWidth = _maxX - _minX;
			float groupHeight = _maxY - _minY;

			return new Polygon (new PointF[]
			{
				new PointF(_minX + groupWidth / 2 - width/2, _minY + groupHeight / 2 - height/2),
				new PointF(_minX + groupWidth / 2 - width/2, _minY + groupHeight / 2 + height/2),
				new PointF(_minX + groupWidth / 2 + width/2, _minY + groupHeight / 2 + height/2),
				new PointF(_minX + groupWidth / 2 + width/2, _minY + groupHeight / 2 - height/2)
			});
		}

		public bool Contains (Polygon polygon)
		{
			Polygon smallItem = ToSmallPolygon (_objectWidth, _objectHeight);

			return smallItem.IntersectsWith (polygon);
		}
		/// <summary>
		/// Needs at least one point, since shape[0] is read directly. The else-if is sound because
		/// the first point sets both min and max, so no later point can exceed both.
		/// </summary>
		internal void AddItem (T item)
		{
			var shape = item.Shape.Points;
			float minX = shape [0].X;
			float minY = shape [0].Y;
			float maxX = shape [0].X;
			float maxY = shape [0].Y;

			for (int i = 1; i < shape.Count; i++)
			{
				var point = shape [i];
				if (point.X < minX)
					minX = point.X;
				else if (point.X > maxX)
					maxX = point.X;

				if (point.Y < minY)
					minY = point.Y;
				else if (point.Y > maxY)
					maxY = point.Y;

			}

			if (minX < _minX)
				_minX = minX;
			if (minY < _minY)
				_minY = minY;
			if (maxX > _maxX)
				_maxX = maxX;
			if (maxY > _maxY)
				_maxY = maxY;

			_items.Add (item);
		}

		public PointF CentrePoint
		{
			get { return new PointF (_minX + (_maxX - _minX) / 2, _minY + (_maxY - _minY) / 2); }
		}
	}

	/// <summary>
	/// A polygon with a caller-chosen tag; Weight is always 0.
	/// </summary>
	public class DeconflictableShape<T> : IDeconflictable
	{
		private readonly Polygon _polygon;

		/// <summary>
		/// Builds an axis-aligned rectangle with its corners listed in order around the centre
		/// point.
		/// </summary>
		public DeconflictableShape (T tag, PointF centrePoint, float width, float height) : this (tag, new[]
		{
			new PointF(centrePoint.X - width/2, centrePoint.Y - height/2),
			new PointF(centrePoint.X + width/2, centrePoint.Y - height/2),
			new PointF(centrePoint.X + width/2, centrePoint.Y + height/2),
			new PointF(centrePoint.X - width/2, centrePoint.Y + height/2)
		})
		{
		}

		public DeconflictableShape (T tag, params PointF[] points)
		{
			Tag = tag;
			_polygon = new Polygon (points);
		}

		public Polygon Shape
		{
			get { return _polygon; }
		}

		public int Weight
		{
			get { return 0; }
		}

		public T Tag { get; private set; }
	}
}
