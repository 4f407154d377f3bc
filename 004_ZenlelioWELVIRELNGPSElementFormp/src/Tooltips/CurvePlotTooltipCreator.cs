/*
 * Builds tooltip entries for curve profile plot points from their 3D position and direction
 * vectors. Both are copied component by component into WPF geometry types for the shared tooltip
 * factory.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Tooltips
{
	using System.Windows.Media.Media3D;
	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
	using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

	public class CurvePlotTooltipCreator : FormPlotBaseTooltipCreator<CurveProfilePlot, CurvePoint, CurveGeometry>
	{
		public CurvePlotTooltipCreator(GenericFormplotBase<CurveProfilePlot, CurvePoint, CurveGeometry> element, DirPoint<CurvePoint, CurveGeometry> point, ValueRepresentationFormatter deviationValueFormatter) : base(element, point, deviationValueFormatter)
		{
		}

		protected override ITooltipEntry CreatePosition(DirPoint<CurvePoint, CurveGeometry> value)
		{
			// The point must carry a value, because Position is read with no null check. Position
			// is typed against FormplotBase, not the curve element.
			return FormPlotTooltipFactory.CreatePositionGroup<FormplotBase>(new Point3D(value.Value.Position.X, value.Value.Position.Y, value.Value.Position.Z));
		}

		protected override ITooltipEntry CreateDirection(DirPoint<CurvePoint, CurveGeometry> value)
		{
			// The direction components go into a Vector3D so the factory can treat them as a
			// vector rather than a location.
			return FormPlotTooltipFactory.CreateDirectionGroup<FormplotBase>(new Vector3D(value.Value.Direction.X, value.Value.Direction.Y, value.Value.Direction.Z));
		}
	}
}
