/*
 * Tooltip creator for surface line plots that overrides only the position and direction entries
 * and leaves the rest to FormPlotBaseTooltipCreator. The position combines the cylinder point's
 * angle with the point's X and Y, and the direction entry is always a zero vector.
 */
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	/// <summary>
	/// Implementation of <see cref="FormPlotBaseTooltipCreator{TTooltipElement,TPoint,TGeometry}"/> for Surfacelineplot elements.
	/// </summary>
	public class SurfaceLinePlotTooltipCreator : FormPlotBaseTooltipCreator<CylindricityPlot, CylinderPoint, CylinderGeometry>
	{
		/// <inheritdoc />
		public SurfaceLinePlotTooltipCreator(GenericFormplotBase<CylindricityPlot, CylinderPoint, CylinderGeometry> element, DirPoint<CylinderPoint, CylinderGeometry> point, ValueRepresentationFormatter deviationValueFormatter)
			: base(element, point, deviationValueFormatter)
		{
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreatePosition(DirPoint<CylinderPoint, CylinderGeometry> value)
		{
			// The point's Angle becomes the first coordinate and Position X and Y the other two;
			// no precision or formatter is passed to the factory.
			return FormPlotTooltipFactory.CreatePositionGroup<FormplotBase>(
				new System.Windows.Media.Media3D.Point3D(value.Value.Angle, value.Position.X, value.Position.Y),
				decimalPrecision: null,
				valueFormatter: null);
		}

		/// <inheritdoc />
		protected override ITooltipEntry CreateDirection(DirPoint<CylinderPoint, CylinderGeometry> value)
			=> FormPlotTooltipFactory.CreateDirectionGroup<FormplotBase>(new System.Windows.Media.Media3D.Vector3D(0, 0, 0), decimalPrecision: null, valueFormatter: null);
	}
}
