/*
 * Models a snap guide: an orientation, an anchor position, a signed offset, a category and a
 * display color. Static factories build bounds, center, point and line guides from a rectangle or
 * a point. Bounds and center guides put the anchor at the middle of the span and store minus half
 * its length as the offset. Equality compares orientation, category and position within 0.01,
 * ignoring offset and color.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	public class SnapLine
	{
		public SnapLine(SnapLineOrientation orientation, Point position, double offset, string category, Color color)
		{
			Orientation = orientation;
			Position = position;
			Offset = offset;
			this.Color = color;
			this.Category = category;
		}

		public SnapLineOrientation Orientation { get; }
		public Point Position { get; }
		public double Offset { get; }
		public string Category { get; }

		public static readonly Color BoundsCategoryColor = SystemColors.HighlightColor;
		public static readonly Color CenterCategoryColor = Colors.Red;
		public static readonly Color LineEdgeCategoryColor = Colors.Green;
		public static readonly Color PointCategoryColor = SystemColors.HighlightColor;
		public Color Color { get; }

		public const string BoundsCategory = "Bounds";

		public const string CenterCategory = "Center";

		public const string LineEdgeCategory = "Line";

		public const string PointCategory = "Point";

		public static SnapLine CreateBoundsSnapLine(SnapBorderType border, Rect bounds)
		{
			if (bounds.IsEmpty)
			{
				throw new ArgumentException("bounds must not be empty.");
			}
			// Any border other than Top, Bottom or Left takes the Right branch and uses the right
			// edge. Example: bounds (10,20,100,50) with Top gives start (10,20) and length 100.
			switch (border)
			{
				case SnapBorderType.Top:
					return CreateBoundsSnapLine(border, new Point(bounds.Left, bounds.Top), bounds.Width);
				case SnapBorderType.Bottom:
					return CreateBoundsSnapLine(border, new Point(bounds.Left, bounds.Bottom), bounds.Width);
				case SnapBorderType.Left:
					return CreateBoundsSnapLine(border, new Point(bounds.Left, bounds.Top), bounds.Height);
				default:
					return CreateBoundsSnapLine(border, new Point(bounds.Right, bounds.Top), bounds.Height);
			}
		}

		public static SnapLine CreateBoundsSnapLine(SnapBorderType border, Point pos, double length)
		{
			switch (border)
			{
				case SnapBorderType.Top:
				case SnapBorderType.Bottom:
					// The anchor moves to the middle of the edge and the offset is minus half its
					// length, so the Top example becomes position (60,20) with offset -50.
					return new SnapLine(SnapLineOrientation.Horizontal, pos + new Vector(length / 2, 0), -length / 2, BoundsCategory, BoundsCategoryColor);
				default:
					return new SnapLine(SnapLineOrientation.Vertical, pos + new Vector(0, length / 2), -length / 2, BoundsCategory, BoundsCategoryColor);
			}
		}

		public static SnapLine CreateCenterSnapLine(SnapLineOrientation orientation, Rect bounds)
		{
			if (bounds.IsEmpty)
			{
				throw new ArgumentException("bounds must not be empty.");
			}
			// Horizontal guides use the width, other orientations the height. Bounds (0,0,40,20)
			// horizontal give position (20,10) and offset -20.
			double length = orientation == SnapLineOrientation.Horizontal ? bounds.Width : bounds.Height;
			return new SnapLine(orientation, new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2), -length / 2, CenterCategory, CenterCategoryColor);
		}

		public static SnapLine CreatePointSnapLine(Point position)
		{
			// Point guides have no orientation and zero offset.
			return new SnapLine(SnapLineOrientation.None, position, 0, PointCategory, PointCategoryColor);
		}

		public static SnapLine CreateLineSnapLine(SnapLineOrientation orientation, Point position)
		{
			return new SnapLine(orientation, position, 0, LineEdgeCategory, LineEdgeCategoryColor);
		}

		#region Implementation of Object

		/// <inheritdoc />
		public override string ToString()
		{
			if (string.IsNullOrEmpty(Category))
			{
				return $"SnapLine ({Orientation}): {Position}";
			}

			return $"SnapLine \"{Category}\" ({Orientation}): {Position}";
		}

		public override bool Equals(object obj)
		{
			// A null argument or one that is not a SnapLine becomes null here, so the result is
			// false.
			return this.Equals(obj as SnapLine);
		}

		public bool Equals(SnapLine other)
		{
			if (other == null)
			{
				return false;
			}

			// Offset and Color are not compared, so guides that differ only in those values are
			// equal.
			return other.Orientation == Orientation &&
				   other.Position.X.IsEqualTo(Position.X, 0.01) &&
				   other.Position.Y.IsEqualTo(Position.Y, 0.01) &&
				   String.Equals(other.Category, Category);
		}

		public override int GetHashCode()
		{
			return ((10 * Position.GetHashCode()).GetHashCode()) ^ (Orientation.GetHashCode());
		}

		#endregion
	}
}
