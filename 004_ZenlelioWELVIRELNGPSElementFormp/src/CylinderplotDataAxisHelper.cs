/*
 * Positions and draws a straight altitude axis beside a 3D cylinder plot, with tick marks, numeric
 * tick labels and a unit label. InitializeDataHelper copies the plot data and records the overall
 * altitude range of the current formplot. SetAxisParameter then stores the layout and font, and
 * maps a chosen segment set into that overall range to get the axis end points. The drawing
 * methods project those 3D points to paper through the ThreeDGraphics object. The order matters:
 * the overall range must exist before SetAxisParameter, and SetAxisParameter must run before any
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	public sealed class CylinderplotDataAxisHelper
	{
		#region Constants

		/// <summary>
		/// Half the radial length of a tick: each tick runs from 0.02 inside the axis radius to
		/// 0.02 outside it.
		/// </summary>
		private const double TickSize = 0.02;

		#endregion Constants

		#region Fields

		private Point3D _BeginAxis;
		private Point3D _EndAxis;
		private double _CylinderScaling;
		private double _DistanceFromCenter;
		/// <summary>
		/// Overall altitude range of the current formplot, used to normalise every altitude onto
		/// the cylinder height; these stay 0 until InitializeDataHelper runs with non-null data.
		/// </summary>
		private double _MinOverallCylinderAltitude;
		private double _MaxOverallCylinderAltitude;
		private double _AbsoluteOverallAltitude;
		/// <summary>
		/// Widest expected tick label (85% of its text width), used to offset labels so they clear
		/// the tick.
		/// </summary>
		private double _MaximumTickLabelDistance;
		/// <summary>
		/// Its sign chooses whether labels sit beyond the outer or the inner tick end, and its size
		/// scales how far along the tick direction they move.
		/// </summary>
		private double _MaximumTickLabelDistanceFactor;
		private Formplots.Data.GenericMultiFormplotData<CylindricityPlot, CylinderPoint, CylinderGeometry> _Data;
		private FontStyle _AxisTicksFontStyle;
		private Vector3D _Rotation;

		#endregion Fields

		#region Constructors

		public CylinderplotDataAxisHelper()
		{
			_DistanceFromCenter = _CylinderScaling = _MinOverallCylinderAltitude = _MaxOverallCylinderAltitude = _AbsoluteOverallAltitude = _MaximumTickLabelDistance = _MaximumTickLabelDistanceFactor = 0;
		}

		#endregion Constructors


		#region methods
		public void InitializeDataHelper(Formplots.Data.GenericMultiFormplotData<CylindricityPlot, CylinderPoint, CylinderGeometry> data)
		{
			if (data == null)
				return;
			_Data = new Data.GenericMultiFormplotData<CylindricityPlot, CylinderPoint, CylinderGeometry>(data.Data);
			DetermineCylinderDimensions();
		}

		private void DetermineCylinderDimensions()
		{
			_MinOverallCylinderAltitude = double.MaxValue;
			_MaxOverallCylinderAltitude = double.MinValue;
			if (_Data == null)
				return;

			double tempRadius;
			// Only CurrentData's segments set the overall range; the radius result is discarded.
			GetCylinderDimensionsFromSegments(_Data.CurrentData.Formplot.Data.Segments, out _MinOverallCylinderAltitude, out _MaxOverallCylinderAltitude, out tempRadius);
			_AbsoluteOverallAltitude = _MaxOverallCylinderAltitude - _MinOverallCylinderAltitude;
		}

		/// <summary>
		/// An altitude is a point's Height times its segment's Actual.Height. For example, a factor
		/// of 2 with point heights 5 and 10 gives 10..20. A segment's radius counts only if it has
		/// points. With no points at all, the outputs stay at double.MaxValue and double.MinValue.
		/// </summary>
		public void GetCylinderDimensionsFromSegments(IEnumerable<Segment<CylinderPoint, CylinderGeometry>> segments, out double minAltitude, out double maxAltitude, out double maxRadius)
		{
			minAltitude = double.MaxValue;
			maxAltitude = double.MinValue;
			maxRadius = double.MinValue;

			foreach(var s in segments)
			{
				var heightFactor = s.Formplot.Actual.Height;
				foreach(var p in s.Points)
				{
					var tempAltitude = p.Height * heightFactor;
					var tempRadius = s.Formplot.Actual.Radius;
					minAltitude = Math.Min(minAltitude, tempAltitude);
					maxAltitude = Math.Max(maxAltitude, tempAltitude);
					maxRadius = Math.Max(maxRadius, tempRadius);
				}
			}
		}
		public void SetAxisParameter(IEnumerable<Segment<CylinderPoint, CylinderGeometry>> segments, double distanceFromCenter, double maximumTickLabelDistanceFactor,  double cylinderScaling, Vector3D rotation, FontStyle ticksFontStyle)
		{
			_DistanceFromCenter = distanceFromCenter;
			_CylinderScaling = cylinderScaling;
			_Rotation = rotation;
			_AxisTicksFontStyle = ticksFontStyle;
			_MaximumTickLabelDistanceFactor = maximumTickLabelDistanceFactor;
			// Runs after the font style is stored because it measures text with it. It measures
			// the overall min and max, so those must already be set.
			CalculateMaximumTickLabelDistance();
			double minAltitude, maxAltitude, tempRadius;
			// These segments may cover only part of the data, so the axis spans just their
			// altitudes within the overall range.
			GetCylinderDimensionsFromSegments(segments, out minAltitude, out maxAltitude, out tempRadius);

			// Maps altitude to the cylinder's height -scaling..scaling using the overall range from
			// InitializeDataHelper, e.g. overall 10..30 with altitude 20 gives 0. A zero overall
			// range divides by zero.
			_BeginAxis = (Point3D)VectorTools.FromCylinder(_DistanceFromCenter, -_Rotation.Z, ((minAltitude - _MinOverallCylinderAltitude) / _AbsoluteOverallAltitude) * 2 * _CylinderScaling - _CylinderScaling);
			_EndAxis = (Point3D)VectorTools.FromCylinder(_DistanceFromCenter, -_Rotation.Z, ((maxAltitude - _MinOverallCylinderAltitude) / _AbsoluteOverallAltitude) * 2 * _CylinderScaling - _CylinderScaling);
		}

		public void DrawAxis(Formplots.PlotScene.ThreeDGraphics g3, DrawingContext dc, Pen axisPen)
		{
			Point begin = g3.TransformToPaper(_BeginAxis);
			Point end = g3.TransformToPaper(_EndAxis);
			dc.DrawGeometry(null, axisPen, WpfTools.CreatePolygonGeometry(false, true, begin, end));
		}

		public void DrawAxisUnitLabel(Formplots.PlotScene.ThreeDGraphics g3, DrawingContext dc)
		{
			Point begin = g3.TransformToPaper(_BeginAxis);
			Point end = g3.TransformToPaper(_EndAxis);

			// Builds the bracketed unit name from the global length-unit setting, lower-cased.
			string labelText = new StringBuilder(@"[").Append(GlobalSettings.Settings.UnitOfLengths == Zenlelio.WELVIREL.Globals.TypeOfMeasureUnit.LengthAsMm ? Zenlelio.WELVIREL.Globals.UnitValue.MmString : Zenlelio.WELVIREL.Globals.UnitValue.InchString).Append(@"]").ToString().ToLower();

			FormattedText text = _AxisTicksFontStyle.CreateFormattedText(labelText, Size.Empty, false);
			text.TextAlignment = TextAlignment.Center;

			// WPF paper Y grows downward, so after the swap begin is the upper end and dir points
			// down along the axis.
			if(begin.Y.IsGreaterThan(end.Y, 1e-12))
			{
				Point tempBegin = begin;
				begin = end; end = tempBegin;
			}

			Vector dir = end - begin;
			dir.Normalize();

			// Moves the label beyond the upper end, against the axis direction, by 0.75 of its
			// width and one height. It is then lifted half a height, because the Y passed to
			// DrawText is the text's top.
			dc.DrawText(text, new Point((begin.X - dir.X * 0.75 * text.Width), begin.Y - dir.Y * text.Height - (text.Height / 2)));
		}

		#endregion methods
		#region public methods

		/// <summary>
		/// Each segment type gets its own ticks. A Line gets one tick at an altitude picked by the
		/// evaluation mode, a Circle gets ticks at its min and max altitude, and a Point segment
		/// gets one tick per point. Other segment types draw nothing.
		/// </summary>
		public void DrawCircleSectionsWithTicksAndUnits(Formplots.PlotScene.ThreeDGraphics g3, DrawingContext dc, List<Segment<CylinderPoint, CylinderGeometry>> segments, TypeOfAltitudeEvaluation typeOfAltitudeEvaluation, Pen ticksPen)
		{
			// Kept across iterations: if the evaluation mode matches no case, a Line segment
			// reuses the altitude from the previous Line segment, or 0.
			var previousAltitude = 0.0;

			foreach(var s in segments)
			{
				double heightFactor = s.Formplot.Actual.Height;
				double tempMinAltitude, tempMaxAltitude, tempRadius;
				switch(s.SegmentType)
				{
					case SegmentTypes.Line:
						switch(typeOfAltitudeEvaluation)
						{
							case TypeOfAltitudeEvaluation.First:
								previousAltitude = s.Points[0].Height * heightFactor;
								break;
							case TypeOfAltitudeEvaluation.Max:
								GetCylinderDimensionsFromSegments(new[] { s }, out tempMinAltitude, out previousAltitude, out tempRadius);
								break;
							case TypeOfAltitudeEvaluation.Min:
								GetCylinderDimensionsFromSegments(new[] { s }, out previousAltitude, out tempMaxAltitude, out tempRadius);
								break;
							case TypeOfAltitudeEvaluation.MinMaxMean:
								GetCylinderDimensionsFromSegments(new[] { s }, out tempMinAltitude, out tempMaxAltitude, out tempRadius);
								previousAltitude = (tempMinAltitude + tempMaxAltitude) / 2;
								break;
							case TypeOfAltitudeEvaluation.ArithmeticMean:
								// Sums the scaled heights and divides only when there is more than
								// one point. For example, heights 1, 2 and 3 with factor 2 sum to
								// 12, and the mean is 4. A single point keeps its own value.
								previousAltitude = s.Points.Sum(value => value.Height * heightFactor);
								if(s.Points.IsMultiple())
									previousAltitude /= s.Points.Count;
								break;
						}
						DrawTicksAndCylinderHeightsInternal(g3, dc, previousAltitude, ticksPen);
						break;
					case SegmentTypes.Circle:
						GetCylinderDimensionsFromSegments(new[] { s }, out tempMinAltitude, out tempMaxAltitude, out tempRadius);
						DrawTicksAndCylinderHeightsInternal(g3, dc, tempMinAltitude, ticksPen);
						DrawTicksAndCylinderHeightsInternal(g3, dc, tempMaxAltitude, ticksPen);
						break;
					case SegmentTypes.Point:
						foreach(var point in s.Points)
						{
							DrawTicksAndCylinderHeightsInternal(g3, dc, point.Height * heightFactor, ticksPen);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Draws one short radial tick at the mapped altitude and labels it with the unscaled
		/// altitude value.
		/// </summary>
		private void DrawTicksAndCylinderHeightsInternal(Formplots.PlotScene.ThreeDGraphics g3, DrawingContext dc, double altitude, Pen ticksPen)
		{
			// Like the axis ends, this mapping applies _CylinderScaling, so ticks lie on the axis.
			Point3D TickBegin = (Point3D)VectorTools.FromCylinder(_DistanceFromCenter - TickSize, -_Rotation.Z, ((altitude - _MinOverallCylinderAltitude) / _AbsoluteOverallAltitude) * 2 * _CylinderScaling - _CylinderScaling);
			Point3D TickEnd = (Point3D)VectorTools.FromCylinder(_DistanceFromCenter + TickSize, -_Rotation.Z, ((altitude - _MinOverallCylinderAltitude) / _AbsoluteOverallAltitude) * 2 * _CylinderScaling - _CylinderScaling);

			dc.DrawGeometry(null, ticksPen, WpfTools.CreatePolygonGeometry(false, true, g3.TransformToPaper(TickBegin), g3.TransformToPaper(TickEnd)));

			string text = GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry>.FormatUnitOfLengthPlotValue(altitude, false, -1, false);
			FormattedText Label = _AxisTicksFontStyle.CreateFormattedText(text, Size.Empty, false);
			Label.TextAlignment = TextAlignment.Center;
			// The names are crossed: TickBeginPaper is the projected outer end and TickEndPaper
			// the inner one, so dir points outward from the axis on paper.
			Point TickBeginPaper = g3.TransformToPaper(TickEnd);
			Point TickEndPaper = g3.TransformToPaper(TickBegin);
			Vector dir = TickBeginPaper - TickEndPaper;
			dir.Normalize();
			// The labels are centre-aligned, so the ±0.5 term shifts the label centre by half the
			// widest label. For example, with factor 1, dir.X = 1 and a width of 40, the centre
			// lands 60 right of the outer end. The vertical term moves the label half a height up,
			// offset by dir.Y.
			dc.DrawText(Label, (_MaximumTickLabelDistanceFactor.IsGreaterThanOrEqualTo(0, 1e-12))
				? new Point(TickBeginPaper.X + _MaximumTickLabelDistance * ((dir.X * _MaximumTickLabelDistanceFactor) + 0.5), TickBeginPaper.Y + Label.Height * (dir.Y - 0.5))
				: new Point(TickEndPaper.X + _MaximumTickLabelDistance * ((dir.X * _MaximumTickLabelDistanceFactor) - 0.5), TickEndPaper.Y + Label.Height * (dir.Y - 0.5)));
		}

		private void CalculateMaximumTickLabelDistance()
		{
			// Measures only the labels of the overall min and max altitudes and keeps the wider
			// one, assuming the extremes give the longest text.
			var text = GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry>.FormatUnitOfLengthPlotValue(_MaxOverallCylinderAltitude, false, -1, false);
			_MaximumTickLabelDistance = _AxisTicksFontStyle.CreateFormattedText(text, Size.Empty, false).Width * 0.85;

			text = GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry>.FormatUnitOfLengthPlotValue(_MinOverallCylinderAltitude, false, -1, false);
			var widthMin = _AxisTicksFontStyle.CreateFormattedText(text, Size.Empty, false).Width * 0.85;

			_MaximumTickLabelDistance = _MaximumTickLabelDistance.IsGreaterThan(widthMin, 1e-12) ? _MaximumTickLabelDistance : widthMin;
		}

		#endregion public methods
	}
}
