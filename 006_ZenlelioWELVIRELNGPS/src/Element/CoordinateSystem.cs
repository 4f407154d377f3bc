using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Element.Line;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Draws the symbol of a coordinate system: its axes from the origin of the drawing context,
	/// in paper millimetres.
	/// </summary>
	public static class CoordinateSystem
	{
		/// <summary>
		/// Draws the axis <paramref name="index"/> of <paramref name="axes"/> (X and Y of each end
		/// point are used) from the origin with the cap at its end, and the label just beyond the
		/// end. An axis of length zero (seen head-on) is not drawn.
		/// </summary>
		public static void DrawAxis(DrawingContext dc, Point3D[] axes, int index, Pen pen, string label, FontStyle font, LineCap endCap)
		{
			var end = new Point(axes[index].X, axes[index].Y);
			if ((end - new Point()).Length < 1e-12)
				return;

			LineCap.DrawLineWithCap(dc, pen, LineCap.NoLineCap, endCap, new Point(), end);
			if (string.IsNullOrEmpty(label) || font == null)
				return;

			var text = font.CreateFormattedText(label);
			dc.DrawText(text, new Point(end.X * 1.2 - text.Width / 2, end.Y * 1.2 - text.Height / 2));
		}
	}
}
