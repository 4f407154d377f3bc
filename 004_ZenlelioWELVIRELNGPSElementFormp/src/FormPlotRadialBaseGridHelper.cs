/*
 * Builds the radial grid of a round formplot and draws it into a WPF DrawingContext: spokes from
 * the center of the projection rectangle, angle labels at the spoke ends, and concentric helper
 * circles. CreateDirPointFromAngle turns an angle in degrees and a radius into a point in the
 * projection plane. CreateRadialDirLines and GetGroupedPointsWithAngles both split the full turn
 * into equal steps and call it for each step. The drawing methods pass every point through
 * ThreeDGraphics.TransformToPaper before they draw geometry or text. Label positions are first
 * collected as GroupedPointWithAngle values and then drawn by one of two text methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

using Point = System.Windows.Point;
using Geometry = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.Geometry;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public static class FormPlotRadialBaseGridHelper
	{
		/// <summary>
		/// Calculates a point on the circle using its angle an the radius
		/// </summary>
		private static DirPoint<TPoint, TGeometry> CreateDirPointFromAngle<TPoint, TGeometry>(Rect projectionRect, Double radius, Double currentAngle)
			where TPoint : Point<TPoint, TGeometry>, new()
			where TGeometry : Geometry, new()
		{
			if (projectionRect.IsEmpty || radius.IsEqualTo(0))
			{
				// An empty rectangle or a zero radius gives the Empty point, not the center.
				return DirPoint<TPoint, TGeometry>.Empty;
			}

			if (currentAngle.IsLessThan(90))
			{
				// Each quadrant takes cos and sin of an angle reduced to 0–90 and sets the signs
				// by hand, which matches cos and sin of the full angle. Offsets are halved, so the
				// point lies radius/2 from the center. Example: angle 0, radius 100, 200x200 rect
				// gives (150, 100).
				var currentPoint = new Point(
					Math.Cos(currentAngle * Math.PI / 180) * radius, 
					Math.Sin(currentAngle * Math.PI / 180) * radius);
				return new DirPoint<TPoint, TGeometry>(new Point3D(
					currentPoint.X * 0.5 + projectionRect.Width / 2, 
					projectionRect.Height / 2 + currentPoint.Y * 0.5, 0), new Vector3D());
			}

			if (currentAngle.IsGreaterThanOrEqualTo(90) && currentAngle.IsLessThan(180))
			{
				// Second quadrant: x is mirrored left of the center. Example: angle 120 reduces to
				// 60, so x = Width/2 - 0.25*radius.
				var currentPoint = new Point(
					Math.Cos((180 - currentAngle) * Math.PI / 180) * radius, 
					Math.Sin((180 - currentAngle) * Math.PI / 180) * radius);
				return new DirPoint<TPoint, TGeometry>(new Point3D(
					projectionRect.Width / 2 - currentPoint.X * 0.5, 
					projectionRect.Height / 2 + currentPoint.Y * 0.5, 0), new Vector3D());
			}

			if (currentAngle.IsGreaterThanOrEqualTo(180) && currentAngle.IsLessThan(270))
			{
				// Third quadrant: the point lies left of the center and below it in y.
				var currentPoint = new Point(
					Math.Cos((currentAngle - 180) * Math.PI / 180) * radius, 	
					Math.Sin((currentAngle - 180) * Math.PI / 180) * radius);
				return new DirPoint<TPoint, TGeometry>(new Point3D(
					projectionRect.Width / 2 - currentPoint.X * 0.5, 
					projectionRect.Height / 2 - currentPoint.Y * 0.5, 0), new Vector3D());
			}
			else
			{
				// The else branch covers 270 and above, so 360 reduces to 0 and gives the same
				// point as angle 0.
				var currentPoint = new Point(
					Math.Cos((360 - currentAngle) * Math.PI / 180) * radius,
					Math.Sin((360 - currentAngle) * Math.PI / 180) * radius);
				return new DirPoint<TPoint, TGeometry>(new Point3D(
					currentPoint.X * 0.5 + projectionRect.Width / 2,
					projectionRect.Height / 2 - currentPoint.Y * 0.5, 0), new Vector3D());
			}
		}

		/// <summary>
		/// Builds a centered label such as "45°". The angle is rounded to two decimals with the
		/// invariant culture, so the separator is always a point; for example, 360/7 gives
		/// "51.43°".
		/// </summary>
		private static FormattedText FormattedText(FontStyle axisTextFont, double currentAngle)
		{
			var angleString = new System.Text.StringBuilder(Math.Round(currentAngle, 2).ToString(CultureInfo.InvariantCulture)).Append("°");
			var text = axisTextFont.CreateFormattedText(angleString.ToString(), Size.Empty, false);
			text.TextAlignment = TextAlignment.Center;
			return text;
		}

		/// <summary>
		/// Returns one spoke per segment, running from the rect center to a point radius/2 away, at
		/// angles angleStep, 2*angleStep, up to exactly 360. Example: a count of 4 gives 90, 180,
		/// 270 and 360. It returns an empty array for a count below 1, an empty rect or a zero
		/// radius.
		/// </summary>
		public static DirLine<TPoint, TGeometry>[] CreateRadialDirLines<TPoint, TGeometry>(Rect projectionRect, Double radius, Int32 gridSegmentCount)
			where TPoint : Point<TPoint, TGeometry>, new()
			where TGeometry : Geometry, new()
		{
			var lineList = new List<DirLine<TPoint, TGeometry>>();

			if (gridSegmentCount < 1 || projectionRect.IsEmpty || radius.IsEqualTo(0))
			{
				return lineList.ToArray();
			}

			var angleStep = 360d / gridSegmentCount;

			var initialPoint = new DirPoint<TPoint, TGeometry>(
				new Point3D(projectionRect.Width / 2, projectionRect.Height / 2, 0), new Vector3D());
			for (var i = 1; i <= gridSegmentCount; i++)
			{
				lineList.Add(new DirLine<TPoint, TGeometry>(initialPoint, CreateDirPointFromAngle<TPoint, TGeometry>(projectionRect, radius, angleStep * i)));
			}

			return lineList.ToArray();
		}

		/// <summary>
		/// Draws all spokes as one frozen StreamGeometry with the pen and no fill.
		/// </summary>
		public static void DrawRadialHelperLines<TPoint, TGeometry>(
			ThreeDGraphics g3,
			DrawingContext dc,
			Pen pen,
			Rect projectionRect,
			Double radius,
			Int32 radialHelperLinesCount)
			where TPoint : Point<TPoint, TGeometry>, new()
			where TGeometry : Geometry, new()
		{
			var dirLines = CreateRadialDirLines<TPoint, TGeometry>(projectionRect, radius, radialHelperLinesCount);

			if (!dirLines.HasAtLeast(1))
			{
				return;
			}

			var geom = new StreamGeometry();
			using (var sc = geom.Open())
			{
				// The figure starts at the first spoke's start, which is the shared center.
				sc.BeginFigure(g3.TransformToPaper(dirLines[0].Start.Position), false, false);
				foreach (var line in dirLines)
				{
					// This unstroked LineTo moves back to the center, so each spoke is stroked on
					// its own within the single figure.
					sc.LineTo(g3.TransformToPaper(line.Start.Position), false, false);
					sc.LineTo(g3.TransformToPaper(line.End.Position), true, false);
				}
			}
			geom.Freeze();
			dc.DrawGeometry(null, pen, geom);
		}

		/// <summary>
		/// Returns one label anchor per segment in paper coordinates. The modulo turns the last
		/// angle of 360 into 0, so a count of 4 gives 90, 180, 270 and 0. It returns an empty array
		/// for a count of 0 or less, an empty rect or a zero radius.
		/// </summary>
		public static GroupedPointWithAngle[] GetGroupedPointsWithAngles<TPoint, TGeometry>(
			ThreeDGraphics g3,
			Rect projectionRect,
			Double radius,
			Int32 gridSegmentCount)
			where TPoint : Point<TPoint, TGeometry>, new()
			where TGeometry : Geometry, new()
		{
			var angleTextsDirPointAndAngle = new List<GroupedPointWithAngle>();

			if (gridSegmentCount <= 0 || projectionRect.IsEmpty || radius.IsEqualTo(0))
			{
				return angleTextsDirPointAndAngle.ToArray();
			}

			var angleStep = 360d / gridSegmentCount;

			//Calculate point on circle and angle from formplot center
			for (int i = 1; i <= gridSegmentCount; i++)
			{
				var currentAngle = Math.Abs((angleStep * i) % 360);
				var dirPoint = CreateDirPointFromAngle<TPoint, TGeometry>(projectionRect, radius, currentAngle);
				var textPoint = g3.TransformToPaper(dirPoint.Position);
				var groupedPointsWithAngle = new GroupedPointWithAngle(currentAngle, textPoint);
				angleTextsDirPointAndAngle.Add(groupedPointsWithAngle);
			}

			return angleTextsDirPointAndAngle.ToArray();
		}

		/// <summary>
		/// Moves the label outward along its angle by the text height plus one unit; 0.0174… is
		/// π/180. The text-height part of the vertical shift applies only below 180°. Example with
		/// height 12: angle 0 shifts x by 13, and angle 90 shifts y by -13.
		/// </summary>
		public static void DrawAngleAsTextAtPoint(DrawingContext dc, GroupedPointWithAngle groupedPointWithAngle, FontStyle axisTextFont)
		{
			var text = FormattedText(axisTextFont, groupedPointWithAngle.CurrentAngle);

			var adjustedPoint = new Point(
				groupedPointWithAngle.CurrentPoint.X + Math.Cos(0.017453292519943295 * groupedPointWithAngle.CurrentAngle) * text.Height + Math.Cos(0.017453292519943295 * groupedPointWithAngle.CurrentAngle),
				groupedPointWithAngle.CurrentPoint.Y - (groupedPointWithAngle.CurrentAngle.IsLessThan(180) ? Math.Sin(0.017453292519943295 * groupedPointWithAngle.CurrentAngle) * text.Height : 0) - Math.Sin(0.017453292519943295 * groupedPointWithAngle.CurrentAngle));

			dc.DrawText(text, adjustedPoint);
		}

		/// <summary>
		/// The angle is mapped to 90 minus itself and wrapped into 0–360 for the offset only; the
		/// label still shows the original angle.
		/// </summary>
		public static void DrawAngleAsMirroredTextAtPoint(DrawingContext dc, GroupedPointWithAngle groupedPointWithAngle, FontStyle axisTextFont)
		{
			var text = FormattedText(axisTextFont, groupedPointWithAngle.CurrentAngle);

			//Rotate back to text by 90 degree; subtract angle to flip direction and set in range 0-360
			var currentRotatedAngle = (90 - groupedPointWithAngle.CurrentAngle);
			// Example: 180 becomes -90 and wraps to 270, so y gets no text-height shift, only +1.
			if (currentRotatedAngle.IsLessThan(0d))
			{
				currentRotatedAngle += 360;
			}

			var adjustedPoint = new Point(
				groupedPointWithAngle.CurrentPoint.X + Math.Cos(0.017453292519943295 * currentRotatedAngle) * text.Height + Math.Cos(0.017453292519943295 * currentRotatedAngle),
				groupedPointWithAngle.CurrentPoint.Y - (currentRotatedAngle.IsLessThan(180) ? Math.Sin(0.017453292519943295 * currentRotatedAngle) * text.Height : 0) - Math.Sin(0.017453292519943295 * currentRotatedAngle));

			dc.DrawText(text, adjustedPoint);
		}

		/// <summary>
		/// Draw evenly spread, concentric circles using <paramref name="center"/> as its center.
		/// </summary>
		public static void DrawHelperCircles(
			ThreeDGraphics g3,
			DrawingContext dc,
			Point3D center,
			Pen helperCirclesPen,
			Double radius,
			Int32 numberHelperCircles,
			Int32 nominalCircleResolution)
		{
			// Nothing is drawn unless there is at least one circle and at least one vertex per
			// circle.
			if (numberHelperCircles < 1 || nominalCircleResolution < 1)
			{
				return;
			}

			var circleRadii = new List<Double>();
			for (var i = 1; i <= numberHelperCircles; i++)
			{
				// Radii are spread evenly up to radius/2, the same reach as the spokes. Example:
				// radius 100 with 4 circles gives 12.5, 25, 37.5 and 50.
				circleRadii.Add(0.5 * radius * i / numberHelperCircles);
			}

			// Angle between neighbouring vertices, in radians.
			var angleIncrement = 2 * Math.PI / nominalCircleResolution;

			foreach (var circleRadius in circleRadii)
			{
				var circle = new List<Point>(nominalCircleResolution);
				for (var i = 0; i < nominalCircleResolution; i++)
				{
					// Each circle is a polygon of nominalCircleResolution vertices around the
					// caller's center, built at height 0 and then transformed to paper.
					circle.Add(g3.TransformToPaper(center + VectorTools.FromCylinder(circleRadius, angleIncrement * i, 0.0d)));
				}
				dc.DrawGeometry(null, helperCirclesPen, WpfTools.CreatePolygonGeometry(true, true, circle));
			}
		}
	}

	/// <summary>
	/// Transport struct of current angle and position of angle's endpoint
	/// </summary>
	public struct GroupedPointWithAngle
	{
		public GroupedPointWithAngle(double currentAngle, Point currentPoint)
		{
			CurrentAngle = currentAngle;
			CurrentPoint = currentPoint;
		}

		/// <summary>
		/// In this file the angle is in degrees, 0 to under 360, and the point is already in paper
		/// coordinates.
		/// </summary>
		public double CurrentAngle { get; }
		public Point CurrentPoint { get; }
	}
}
