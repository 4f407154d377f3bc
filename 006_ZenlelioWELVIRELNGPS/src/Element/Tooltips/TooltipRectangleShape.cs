/*
 * Wraps a rectangle and a transform as a frozen tooltip hit region, and answers distance and
 * closest-point queries in millimetres against the transformed rectangle's bounds.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
	public class TooltipRectangleShape<T> : TaggedTooltipShape<T>
	{
		private RectangleGeometry _Rectangle;

		public TooltipRectangleShape(Rect rectangle, Matrix transform, T data, Func<T, ElementTooltip> tooltipCreator) : base(data, tooltipCreator)
		{
			_Rectangle = new RectangleGeometry(rectangle) { Transform = new MatrixTransform(transform) };
			_Rectangle.Freeze();
		}

		/// <summary>
		/// These are the bounds of the transformed geometry, so a rotating transform yields the
		/// enclosing axis-aligned box, which the queries below measure against.
		/// </summary>
		public Rect Rectangle { get { return _Rectangle.Bounds; } }

		public override UnitValue DistanceTo(UnitPoint pt)
		{
			return new UnitValue(TooltipGeometryHelper.DistanceBetween(Rectangle, pt.AsMm), PageUnit.Mm);
		}

		public override Geometry GetOutline(double zoom)
		{
			return _Rectangle;
		}

		public override UnitPoint GetClosestPointOnOutlinePath(UnitPoint pt, double zoom = 1)
		{
			return new UnitPoint(TooltipGeometryHelper.GetClosestPointOnRectOutline(Rectangle, pt.AsMm), PageUnit.Mm);
		}
	}
}
