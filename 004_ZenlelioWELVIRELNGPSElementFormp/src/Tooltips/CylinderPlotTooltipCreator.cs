/*
 * Builds tooltips for cylindricity plot points. The position is shown as a group of the point's
 * angle and a height, and no direction entry is given. The height is the point's stored height
 * scaled by the actual geometry's Height of its segment's formplot.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
	using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

	/// <summary>
	/// Class for adding tooltip functionality to Cylinderplot graphics
	/// </summary>
	public class CylinderPlotTooltipCreator : FormPlotBaseTooltipCreator<CylindricityPlot, CylinderPoint, CylinderGeometry>
	{
		public CylinderPlotTooltipCreator(GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry> element, DirPoint<CylinderPoint, CylinderGeometry> point, ValueRepresentationFormatter deviationValueFormatter) : base(element, point, deviationValueFormatter)
		{
		}

		/// <summary>
		/// Multiplies the point's height by the actual geometry height. For example, height 0.5
		/// times actual height 40 gives 20.
		/// </summary>
		private static double GetAdjustedDirPointHeight(DirPoint<CylinderPoint, CylinderGeometry> value)
		{
			var segmentTransformatationFactor = value.Value?.Segment.Formplot.Actual;
			var cylinderHeightOfCenterCircle = value.Value?.Height;
			// If either factor is null, the nullable product is null and the result falls back to
			// 0.
			return (cylinderHeightOfCenterCircle *
			        segmentTransformatationFactor?.Height) ??
			       0;
		}

		protected override ITooltipEntry CreatePosition(DirPoint<CylinderPoint, CylinderGeometry> value)
		{
			double height = GetAdjustedDirPointHeight(value);

			// Groups the angle line and the scaled height line under one "Position" heading.
			return new TooltipGroup("Position",
			                                          FormPlotTooltipFactory.CreateAngleLine<CylinderplotElement>(value.Value?.Angle), FormPlotTooltipFactory.CreateHeightLine<CylinderplotElement>(height));
		}

		protected override ITooltipEntry CreateDirection(DirPoint<CylinderPoint, CylinderGeometry> value)
		{
			// Cylinder points get no direction entry; null is returned.
			return null;
		}
	}
}
