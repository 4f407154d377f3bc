/*
 * Holds an axis's placement, bounds, optional origin and label settings, and works out where the
 * axis crosses the bounds. GetOriginOrDefault falls back to the centre of AxisBounds when Origin
 * is unset, and GetFixatedOrigin then pins one coordinate to an edge for edge placements. Labels
 * come from the pluggable LabelProvider, which receives this axis to read its bounds, origin,
 * orientation and Epsilon.
 */
using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis
{
	public class FormplotAxis
	{
		public Point? Origin { get; set; }

		public AxisPlacement Placement { get; set; }

		public IAxisLabelProvider LabelProvider { get; set; }

		public bool RotateLabels { get; set; }

		public AxisUnitLabel UnitLabel { get; set; }

		public Rect AxisBounds { get; set; } = new Rect(0, 0, 10, 10);

		/// <summary>
		/// Tolerance ScaleLabelProvider uses to snap tick index ratios that sit next to a whole
		/// number.
		/// </summary>
		public double Epsilon { get; set; } = 1e-12;

		public Point GetOriginOrDefault()
		{
			if (Origin.HasValue)
			{
				return Origin.GetValueOrDefault();
			}

			return GetBoundsCenter(AxisBounds);
		}

		private Point GetBoundsCenter(Rect axisBounds)
		{
			// Rect.Empty has infinite negative size, so it falls back to (0, 0) instead of a
			// non-finite centre; with the default bounds the centre is (5, 5).
			if (!axisBounds.IsEmpty)
			{
				return new Point(axisBounds.Left + axisBounds.Width / 2, axisBounds.Top + axisBounds.Height / 2);
			}

			return new Point(0, 0);
		}

		public Point GetFixatedOrigin()
		{
			var origin = GetOriginOrDefault();

			// Through-origin placements match no case and keep the resolved origin; for example
			// Bottom with default bounds and no Origin gives (5, 10).
			switch (Placement)
			{
				case AxisPlacement.Top:
					origin.Y = AxisBounds.Top;
					break;
				case AxisPlacement.Bottom:
					origin.Y = AxisBounds.Bottom;
					break;
				case AxisPlacement.Left:
					origin.X = AxisBounds.Left;
					break;
				case AxisPlacement.Right:
					origin.X = AxisBounds.Right;
					break;
			}

			return origin;
		}

		public IEnumerable<AxisLabel> GetLabels()
		{
			// A missing provider yields an empty sequence, not null.
			return LabelProvider?.ComputeLabels(this) ?? new AxisLabel[] { };
		}

		public bool IsHorizontal()
		{
			return Placement == AxisPlacement.HorizontalThroughOrigin
				|| Placement == AxisPlacement.Top
				|| Placement == AxisPlacement.Bottom;
		}
	}
}
