/*
 * Generates evenly spaced tick labels for a FormplotAxis. The approximate paper tick distance is
 * turned into a rounded distance in space units through the space-to-paper ratio held by
 * Alignment, then mapped back to paper units. ComputeLabels enumerates integer multiples of that
 * distance that fall inside AxisBounds measured from the axis origin, labelling each with its
 * space value. The iterator is lazy, so Alignment and the axis are read only when the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis
{
	public class ScaleLabelProvider : IAxisLabelProvider
	{
		private Axis3DAlignment _Alignment = new Axis3DAlignment();
		private readonly double _ApproximateTickDistance;
		private readonly ScaleTickBoundingUnit _ScaleUnit;

		/// <summary>
		/// Defaults: ticks roughly 20 paper units apart, Mm rounding, no custom formatter.
		/// </summary>
		public ScaleLabelProvider()
		{
			_ApproximateTickDistance = 20;
			_ScaleUnit = ScaleTickBoundingUnit.Mm;
		}

		public ScaleLabelProvider(Axis3DAlignment alignment, double approximateTickDistance, ScaleTickBoundingUnit scaleUnit)
		{
			if (approximateTickDistance.IsLessThanOrEqualTo(0))
			{
				throw new ArgumentException("Parameter approximateTickDistance must be greater then 0.");
			}

			Alignment = alignment ?? throw new ArgumentNullException(nameof(alignment));
			_ApproximateTickDistance = approximateTickDistance;
			_ScaleUnit = scaleUnit;
		}

		public ScaleLabelProvider(Axis3DAlignment alignment, double approximateTickDistance, ScaleTickBoundingUnit scaleUnit, Func<double, int, string> customFormatter)
		{
			if (approximateTickDistance.IsLessThanOrEqualTo(0))
			{
				throw new ArgumentException("Parameter approximateTickDistance must be greater then 0.");
			}

			Alignment = alignment ?? throw new ArgumentNullException(nameof(alignment));
			_ApproximateTickDistance = approximateTickDistance;
			_ScaleUnit = scaleUnit;
			LabelFormatter = customFormatter ?? throw new ArgumentNullException(nameof(customFormatter)); ;
		}

		public Axis3DAlignment Alignment
		{
			get => _Alignment;
			set => _Alignment = value ?? throw new ArgumentNullException(nameof(value));
		}

		public Func<double, int, string> LabelFormatter { get; set; }

		/// <summary>
		/// Returns zero with precision 0 when the space length is zero. Otherwise, for example,
		/// space 100, paper 50 and approximate 20 give a desired distance of 40 space units before
		/// rounding.
		/// </summary>
		private static double GetSpaceAxisTickDistance(double spaceAxisLength, double paperAxisLength, double approximateTickDistance, ScaleTickBoundingUnit boundingType, out int precision)
		{
			if (spaceAxisLength.IsEqualTo(0))
			{
				precision = 0;
				return 0;
			}

			var desiredTickDistance = spaceAxisLength * approximateTickDistance / paperAxisLength;

			double result;
			if (boundingType == ScaleTickBoundingUnit.Inch)
			{
				// Divides by 25.4 millimetres per inch so the rounding happens in inches, then
				// scales back.
				result = PlotBaseHelper.RoundValueToNearest(desiredTickDistance / 25.4, out precision) * 25.4;
			}
			else
			{
				result = PlotBaseHelper.RoundValueToNearest(desiredTickDistance, out precision);
			}

			if (boundingType == ScaleTickBoundingUnit.Integer)
			{
				var intResult = Math.Round(result, MidpointRounding.ToEven);

				// Forces a magnitude of at least 1, keeping the sign, so Integer ticks never
				// collapse to zero.
				if (intResult.IsEqualTo(0))
				{
					if (result.IsLessThan(0))
					{
						intResult = -1;
					}
					else
					{
						intResult = 1;
					}
				}

				return intResult;
			}

			return result;
		}

		/// <summary>
		/// Snaps values within epsilon of a whole number to that number instead of rounding up,
		/// keeping the sign; for example 2.0000000000001 gives 2, not 3.
		/// </summary>
		public static int EpsilonCeiling(double value, double epsilon)
		{
			var absolute = Math.Abs(value);
			var floor = Math.Floor(absolute);

			if (absolute.IsEqualTo(floor, epsilon))
			{
				return (int) (Math.Sign(value) * floor);
			}

			return (int) Math.Ceiling(value);
		}

		/// <summary>
		/// Mirror of EpsilonCeiling: 2.9999999999999 gives 3, not 2, so a tick on the far edge is
		/// not lost.
		/// </summary>
		public static int EpsilonFloor(double value, double epsilon)
		{
			var absolute = Math.Abs(value);
			var ceiling = Math.Ceiling(absolute);

			if (absolute.IsEqualTo(ceiling, epsilon))
			{
				return (int) (Math.Sign(value) * ceiling);
			}

			return (int) Math.Floor(value);
		}

		public IEnumerable<AxisLabel> ComputeLabels(FormplotAxis axis)
		{
			var singleSpaceTickDistance = GetSpaceAxisTickDistance(_Alignment.SpaceDistanceToPositivePoint, _Alignment.PaperDistanceToPositivePoint, _ApproximateTickDistance, _ScaleUnit, out var precision);

			if (singleSpaceTickDistance.IsEqualTo(0))
			{
				// Zero tick distance would make the index range infinite, so no labels are
				// produced.
				yield break;
			}

			var singlePaperTickDistance = singleSpaceTickDistance * (_Alignment.PaperDistanceToPositivePoint / _Alignment.SpaceDistanceToPositivePoint);

			double start;
			double end;
			// Ranges are measured from the origin, so paper positions are relative to it; vertical
			// axes run from Top to Bottom.
			if (axis.IsHorizontal())
			{
				start = axis.AxisBounds.Left - axis.GetOriginOrDefault().X;
				end = axis.AxisBounds.Right - axis.GetOriginOrDefault().X;
			}
			else
			{
				start = axis.AxisBounds.Top - axis.GetOriginOrDefault().Y;
				end = axis.AxisBounds.Bottom - axis.GetOriginOrDefault().Y;
			}

			// Example: bounds 0 to 100, origin X 50, paper tick 20 give start -2.5 and end 2.5, so
			// indices -2 to 2.
			var firstIndex = EpsilonCeiling(start / singlePaperTickDistance, axis.Epsilon);
			var lastIndex = EpsilonFloor(end / singlePaperTickDistance, axis.Epsilon);

			for (var i = firstIndex; i <= lastIndex; i++)
			{
				var spaceTick = i * singleSpaceTickDistance;
				var paperTick = i * singlePaperTickDistance;

				var label = LabelFormatter != null
					? LabelFormatter(spaceTick, precision)
					: spaceTick.ToString(CultureInfo.CurrentCulture);

				// Paper position goes to layout, while the text shows the space value, e.g. index
				// 2 with a space tick of 40 is labelled 80 at paper offset 40.
				yield return new AxisLabel(paperTick, label);
			}
		}
	}
}
