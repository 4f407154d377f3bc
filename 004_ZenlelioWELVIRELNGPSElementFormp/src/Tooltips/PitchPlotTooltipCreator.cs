/*
 * Builds tooltip entries for a pitch plot point by overriding the creator hooks of
 * FormPlotBaseTooltipCreator. The position and direction entries are always null. Tolerance, delta
 * and fallback entries are produced only when the point has a value whose segment's formplot has
 * an Actual. Every numeric value passes through GetNumericTooltipValue, which chooses the
 * formatter from the unit converter's measure type.
 */
using System;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <summary>
	/// Implementation of <see cref="FormPlotBaseTooltipCreator{TTooltipElement,TPoint,TGeometry}"/> for Pitchplot elements.
	/// </summary>
	public class PitchPlotTooltipCreator : FormPlotBaseTooltipCreator<PitchPlot, PitchPoint, PitchGeometry>
	{
		/// <summary>
		/// This converter supplies the measure type and source unit that decide how numbers are
		/// formatted.
		/// </summary>
		private readonly UnitConverter _UnitConverter;

		/// <summary>
		/// Initializes a new instance of the <see cref="PitchPlotTooltipCreator"/> class.
		/// </summary>
		/// <param name="element">The element for the tooltip</param>
		/// <param name="point">The formplot point that is of interest.</param>
		/// <param name="deviationValueFormatter">The deviation value formatter</param>
		/// <param name="unitConverter">Converter of the used measuring unit.</param>
		public PitchPlotTooltipCreator(PitchplotElement element, DirPoint<PitchPoint, PitchGeometry> point, ValueRepresentationFormatter deviationValueFormatter, UnitConverter unitConverter)
			: base(element, point, deviationValueFormatter)
		{
			_UnitConverter = unitConverter;
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreatePosition(DirPoint<PitchPoint, PitchGeometry> value) => null;
		/// <inheritdoc />
		protected override ITooltipEntry CreateDirection(DirPoint<PitchPoint, PitchGeometry> value) => null;

		/// <inheritdoc/>
		protected override ITooltipEntry CreateTolerances(DirPoint<PitchPoint, PitchGeometry> value)
		{
			var standardPitchPoint = value.Value;
			if (standardPitchPoint == null)
				return null;

			// Without an actual formplot behind the segment there is nothing to compare, so no
			// tolerance entry is produced.
			if (standardPitchPoint.Segment?.Formplot?.Actual == null)
				return null;

			// When there is no tolerance, both limits are shown as 0 rather than being left out.
			var toleranceLower = GetNumericTooltipValue(standardPitchPoint.GetTolerance()?.Lower ?? 0);

			var toleranceUpper = GetNumericTooltipValue(standardPitchPoint.GetTolerance()?.Upper ?? 0);

			return FormPlotTooltipFactory.CreateLimitGroup(default(Common.WellKnownToleranceLimits), toleranceLower, toleranceUpper);
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreateDelta(DirPoint<PitchPoint, PitchGeometry> value)
		{
			var standardPitchPoint = value.Value;
			if (standardPitchPoint == null)
				return null;

			if (standardPitchPoint.Segment?.Formplot?.Actual == null)
				return null;
			// The delta line shows the point's deviation, formatted through
			// GetNumericTooltipValue.
			return FormPlotTooltipFactory.CreateDeltaLine<FormplotBase>(GetNumericTooltipValue(value.Deviation));
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreateFallback(DirPoint<PitchPoint, PitchGeometry> value)
		{
			var standardPitchPoint = value.Value;
			if (standardPitchPoint == null || standardPitchPoint.Segment?.Formplot?.Actual == null)
				return null;

			return TooltipFactory.CreateLine(GetNumericTooltipValue(value.Deviation), "FALLBACKLINE");
		}

		private NumericTooltipValue GetNumericTooltipValue(double value)
		{
			// Any measure type other than Angle uses the element's deviation formatter; for angles
			// the formatter is built from the converter's source unit instead.
			if (_UnitConverter.TypeOfMeasure != TypeOfMeasure.Angle)
			{
				return new NumericTooltipValue(value, new ValueRepresentationTooltipValueFormatter(DeviationValueFormatter));
			}
			return new NumericTooltipValue(value, FormPlotTooltipFactory.CreateFormatterForAngleValue(_UnitConverter.TypeOfSourceUnit, false));
		}
	}
}
