/*
 * Provides tooltips for bore pattern plots. The provider hands each point to a creator that shows
 * the point's 3D position and direction. The creator also turns the point's tolerance into a lower
 * and upper limit pair. The tolerance shape decides how the two limits are filled, and any bound
 * left unset is shown as zero.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using System;
	using WellKnownToleranceLimits = Common.WellKnownToleranceLimits;
	using System.Windows.Media.Media3D;
	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
	using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
	using ToleranceType = Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat.ToleranceType;

	public sealed class BorepatternPlotElementTooltipProvider : FormPlotBaseTooltipProvider<BorepatternplotElement, BorePatternPlot, CurvePoint, CurveGeometry>
	{
		protected override FormPlotBaseTooltipCreator<BorePatternPlot, CurvePoint, CurveGeometry> GetTooltipCreator(DirPoint<CurvePoint, CurveGeometry> point)
		{
			return new BorepatternplotTooltipCreator(this.TooltipElement, point, this.TooltipElement.DeviationValueFormatter);
		}
	}

	public class BorepatternplotTooltipCreator : FormPlotBaseTooltipCreator<BorePatternPlot, CurvePoint, CurveGeometry>
	{
		public BorepatternplotTooltipCreator(GenericFormplotBase<BorePatternPlot, CurvePoint, CurveGeometry> element, DirPoint<CurvePoint, CurveGeometry> point, ValueRepresentationFormatter deviationValueFormatter) : base(element, point, deviationValueFormatter)
		{
		}

		/// <summary>
		/// Copies the point's X, Y and Z into a WPF Point3D. This expects the point to carry a
		/// value.
		/// </summary>
		protected override ITooltipEntry CreatePosition(DirPoint<CurvePoint, CurveGeometry> value)
		{
			return FormPlotTooltipFactory.CreatePositionGroup<FormplotBase>(new Point3D(value.Value.Position.X, value.Value.Position.Y, value.Value.Position.Z));
		}

		/// <summary>
		/// The direction is copied component by component into a Vector3D, just as the position is.
		/// </summary>
		protected override ITooltipEntry CreateDirection(DirPoint<CurvePoint, CurveGeometry> value)
		{
			return FormPlotTooltipFactory.CreateDirectionGroup<FormplotBase>(new Vector3D(value.Value.Direction.X, value.Value.Direction.Y, value.Value.Direction.Z));
		}

		/// <summary>
		/// Returns null when the point has no value or no tolerance. Otherwise the result is always
		/// a symmetric limit group with two numeric values.
		/// </summary>
		protected override ITooltipEntry CreateTolerances(DirPoint<CurvePoint, CurveGeometry> value)
		{
			var tooltipValueFormatter = new ValueRepresentationTooltipValueFormatter(this.DeviationValueFormatter);
			Tolerance internalUpperTolerance = value.Value?.GetTolerance();
			if (internalUpperTolerance == null)
			{
				return null; //no tolerance available
			}

			// Both bounds start as null, so any case that leaves one unset ends up showing 0
			// through the fallbacks below.
			Tolerance localTolerance = new Tolerance(null, null);

			switch (internalUpperTolerance.ToleranceType)
			{
				// Both the None and the Spatial cases leave the local bounds null, so both limits
				// display as 0.
				case ToleranceType.None:
					localTolerance.Lower = null;
					internalUpperTolerance.Upper = null;
					break;
				// For example, a circle tolerance with radius 0.05 gives lower 0 and upper 0.05.
				// If no radius is set, upper stays null and is shown as 0.
				case ToleranceType.Circle:
					localTolerance.Lower = 0;
					if (internalUpperTolerance.CircularToleranceRadius.HasValue)
					{
						localTolerance.Upper = internalUpperTolerance.CircularToleranceRadius.Value;
					}
					break;
				// Rectangle maps height to the lower field and width to the upper field, and each
				// one falls back to 0 when unset.
				case ToleranceType.Rectangle:
					localTolerance.Lower = internalUpperTolerance.RectangleToleranceHeight ?? 0;
					localTolerance.Upper = internalUpperTolerance.RectangleToleranceWidth ?? 0;
					break;
				case ToleranceType.Spatial:
					break;
				default:
					// Any ToleranceType value not handled above raises an exception instead of
					// building a tooltip.
					throw new ArgumentOutOfRangeException();
			}

			// Both values share one formatter that wraps the deviation formatter, so limits are
			// formatted the same way as deviations.
			NumericTooltipValue lowerTolerance = new NumericTooltipValue(localTolerance.Lower ?? 0.0, tooltipValueFormatter);
			NumericTooltipValue upperTolerance = new NumericTooltipValue(localTolerance.Upper ?? 0.0, tooltipValueFormatter);
			return FormPlotTooltipFactory.CreateLimitGroup(WellKnownToleranceLimits.Symmetric, lowerTolerance, upperTolerance);
		}
	}
}
