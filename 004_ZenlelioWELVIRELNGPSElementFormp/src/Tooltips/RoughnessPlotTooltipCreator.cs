using System;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <summary>
	/// Implementation of <see cref="FormPlotBaseTooltipCreator{TTooltipElement,TPoint,TGeometry}"/> for Roughnessplot and Waviness.
	/// </summary>
	public class RoughnessPlotTooltipCreator : FormPlotBaseTooltipCreator<StraightnessPlot, LinePoint, LineGeometry>
	{
		private readonly bool _IsAbbottCurve;
		private readonly ValueRepresentationFormatter _PositionFormatter;
		private readonly string _XAxisUnitText;

		/// <summary>
		/// Initializes a new instance of the <see cref="RoughnessPlotTooltipCreator"/> class.
		/// </summary>
		/// <param name="element">The element for the tooltip</param>
		/// <param name="point">The formplot point that is of interest.</param>
		/// <param name="deviationValueFormatter">The deviation value formatter</param>
		/// <param name="isAbbottCurve">True if the deviationValueFormatter represents an abbott curve.</param>
		/// <param name="positionFormatter">The position formatter</param>
		/// <param name="xAxisUnitText">The unit text of the x axis.</param>
		/// <exception cref="ArgumentNullException">If positionFormatter equals <c>null</c>.</exception>
		public RoughnessPlotTooltipCreator(RoughnessplotElement element, DirPoint<LinePoint, LineGeometry> point, ValueRepresentationFormatter deviationValueFormatter, bool isAbbottCurve, ValueRepresentationFormatter positionFormatter, string xAxisUnitText)
			: base(element, point, deviationValueFormatter)
		{
			_IsAbbottCurve = isAbbottCurve;
			// Position formatting is required even when the plot is no Abbott curve and the
			// position entry is never built.
			_PositionFormatter = positionFormatter ?? throw new ArgumentNullException(nameof(positionFormatter));
			_XAxisUnitText = xAxisUnitText;
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreatePosition(DirPoint<LinePoint, LineGeometry> value)
		{
			// Only Abbott curves show an x-position entry; ordinary roughness and waviness plots
			// show none.
			if (_IsAbbottCurve == false)
				return null;

			// The unit is suppressed because the x-axis unit text is concatenated instead; with
			// AppendUnit left true both units would appear.
			var positionXValueFormatter = new ValueRepresentationTooltipValueFormatter(_PositionFormatter)
			{
				AppendUnit = false
			};
			var xValue = new NumericTooltipValue(value.Position.X, positionXValueFormatter);
			var xValueText = new LiteralTooltipValue(xValue.Content + _XAxisUnitText);
			return TooltipFactory.CreateLine<RoughnessplotElement>(xValueText, "XAxis", ResourceHelper.Get<RoughnessplotElement>("AbbottXAxis"));
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreateDirection(DirPoint<LinePoint, LineGeometry> value) => null;

		/// <inheritdoc />
		protected override ITooltipEntry CreateTolerances(DirPoint<LinePoint, LineGeometry> value) => null;

		/// <inheritdoc />
		protected override ITooltipEntry CreateDelta(DirPoint<LinePoint, LineGeometry> value)
		{
			// Deviations get three more decimals than the standard unit precision, e.g. 4 standard
			// decimals gives 7 here.
			var decimalPrecision = UnitValue.DecimalPrecision + 3;
			return FormPlotTooltipFactory.CreateDeltaLine<RoughnessplotElement>(value.Deviation, decimalPrecision, new ValueRepresentationTooltipValueFormatter(DeviationValueFormatter));
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreateFallback(DirPoint<LinePoint, LineGeometry> value)
		{
			// Fallback uses the same raised precision as the delta line but no deviation formatter
			// and an empty unit text.
			var decimalPrecision = UnitValue.DecimalPrecision + 3;
			return FormPlotTooltipFactory.CreateNumericValueLine("FALLBACKLINE", "", value.Deviation, decimalPrecision);
		}
	}
}
