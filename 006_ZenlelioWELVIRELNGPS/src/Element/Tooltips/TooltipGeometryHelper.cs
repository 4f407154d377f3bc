using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	/// <summary>
	/// Distance and closest-point calculations for tooltip hit shapes. All coordinates are in
	/// millimetres.
	/// </summary>
	public static class TooltipGeometryHelper
	{
		/// <summary>
		/// Zero for a point inside the rectangle, otherwise the distance to its nearest edge.
		/// </summary>
		public static double DistanceBetween(Rect rect, Point pt)
		{
			if (rect.IsEmpty)
				return double.PositiveInfinity;

			var dx = Math.Max(Math.Max(rect.Left - pt.X, 0d), pt.X - rect.Right);
			var dy = Math.Max(Math.Max(rect.Top - pt.Y, 0d), pt.Y - rect.Bottom);
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// A point outside is clamped onto the rectangle; a point inside is moved to the nearest
		/// edge.
		/// </summary>
		public static Point GetClosestPointOnRectOutline(Rect rect, Point pt)
		{
			if (rect.IsEmpty)
				return pt;

			var x = Math.Min(Math.Max(pt.X, rect.Left), rect.Right);
			var y = Math.Min(Math.Max(pt.Y, rect.Top), rect.Bottom);

			if (!rect.Contains(pt) || x != pt.X || y != pt.Y)
				return new Point(x, y);

			var toLeft = pt.X - rect.Left;
			var toRight = rect.Right - pt.X;
			var toTop = pt.Y - rect.Top;
			var toBottom = rect.Bottom - pt.Y;
			var min = Math.Min(Math.Min(toLeft, toRight), Math.Min(toTop, toBottom));

			if (min == toLeft)
				return new Point(rect.Left, pt.Y);
			if (min == toRight)
				return new Point(rect.Right, pt.Y);
			if (min == toTop)
				return new Point(pt.X, rect.Top);
			return new Point(pt.X, rect.Bottom);
		}

		/// <summary>
		/// The circle is the one inscribed in the bounds. The centre itself maps to the rightmost
		/// point of the circle.
		/// </summary>
		public static Point GetClosestPointOnCirclePath(Rect circleBounds, UnitPoint pt)
		{
			var center = new Point(circleBounds.Left + circleBounds.Width / 2d, circleBounds.Top + circleBounds.Height / 2d);
			var radius = circleBounds.Width / 2d;
			var direction = pt.AsMm - center;

			if (direction.Length == 0d)
				return new Point(center.X + radius, center.Y);

			direction.Normalize();
			return center + direction * radius;
		}

		/// <summary>
		/// Zero for a point inside the filled geometry, otherwise the distance to its outline.
		/// </summary>
		public static UnitValue DistanceTo(Geometry geometry, UnitPoint pt)
		{
			if (geometry == null || geometry.IsEmpty())
				return new UnitValue(double.PositiveInfinity, PageUnit.Mm);

			var point = pt.AsMm;
			if (geometry.FillContains(point))
				return new UnitValue(0d, PageUnit.Mm);

			var closest = GetClosestPoint(geometry, point);
			return new UnitValue((closest - point).Length, PageUnit.Mm);
		}

		public static UnitPoint GetClosestPointOnOutlinePath(Geometry geometry, UnitPoint pt)
		{
			if (geometry == null || geometry.IsEmpty())
				return pt;

			return new UnitPoint(GetClosestPoint(geometry, pt.AsMm), PageUnit.Mm);
		}

		/// <summary>
		/// Walks the flattened outline segment by segment and keeps the nearest projection.
		/// </summary>
		private static Point GetClosestPoint(Geometry geometry, Point pt)
		{
			var best = pt;
			var bestDistance = double.PositiveInfinity;

			foreach (var figure in geometry.GetFlattenedPathGeometry().Figures)
			{
				var start = figure.StartPoint;
				var current = start;

				foreach (var segment in figure.Segments)
				{
					var points = segment is PolyLineSegment poly ? poly.Points : segment is LineSegment line ? new PointCollection { line.Point } : null;
					if (points == null)
						continue;

					foreach (var next in points)
					{
						var candidate = ProjectOnSegment(current, next, pt);
						var distance = (candidate - pt).LengthSquared;
						if (distance < bestDistance)
						{
							bestDistance = distance;
							best = candidate;
						}

						current = next;
					}
				}

				if (figure.IsClosed)
				{
					var candidate = ProjectOnSegment(current, start, pt);
					var distance = (candidate - pt).LengthSquared;
					if (distance < bestDistance)
					{
						bestDistance = distance;
						best = candidate;
					}
				}
			}

			return best;
		}

		private static Point ProjectOnSegment(Point a, Point b, Point pt)
		{
			var ab = b - a;
			var lengthSquared = ab.LengthSquared;
			if (lengthSquared == 0d)
				return a;

			var t = Math.Min(Math.Max(((pt - a) * ab) / lengthSquared, 0d), 1d);
			return a + ab * t;
		}
	}
}
