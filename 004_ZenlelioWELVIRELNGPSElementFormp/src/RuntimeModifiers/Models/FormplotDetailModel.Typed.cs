/*
 * Typed layer of the detail model. It keeps the strongly typed source plot and, in
 * UpdateTargetPlot, copies that plot's display settings onto the target plot. These settings are
 * error scaling, segment selection, filter, rotation, colors, data, peak visibility and three pen
 * entries. The target is reached through TargetFormplot, which must be set beforehand.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models
{
	public partial class FormplotDetailModel<TPlot, TPoint, TGeometry> : FormplotDetailModel
		where TPlot : Formplot<TPoint, TGeometry>, new()
		where TPoint : Point<TPoint, TGeometry>, new()
		where TGeometry : Geometry, new()
	{
		private readonly GenericFormplotBase<TPlot, TPoint, TGeometry> _TypedSourceFormPlot;

		public FormplotDetailModel(GenericFormplotBase<TPlot, TPoint, TGeometry> typedSourceFormPlot)
			: base(typedSourceFormPlot)
		{
			_TypedSourceFormPlot = typedSourceFormPlot;
		}

		private GenericFormplotBase<TPlot, TPoint, TGeometry> TypedTargetFormPlot =>
			TargetFormplot as GenericFormplotBase<TPlot, TPoint, TGeometry>;

		public override void UpdateTargetPlot()
		{
			// The method does nothing when TargetFormplot is unset or is not a plot of the same
			// generic type.
			if(TypedTargetFormPlot == null)
			{
				return;
			}

			// The target takes the source's scaling factor with Auto switched off, so it does not
			// compute its own factor from the data.
			TypedTargetFormPlot.ErrorScaling = new AutoValue
											   {
												   Factor = _TypedSourceFormPlot.ErrorScaling.Factor,
												   Auto = false,
											   };
			TypedTargetFormPlot.SegmentSelection = _TypedSourceFormPlot.SegmentSelection;
			TypedTargetFormPlot.Filter = _TypedSourceFormPlot.Filter;

			TypedTargetFormPlot.Rotation = _TypedSourceFormPlot.Rotation;
			TypedTargetFormPlot.ColorScheme = _TypedSourceFormPlot.ColorScheme;
			TypedTargetFormPlot.Data = _TypedSourceFormPlot.Data;


			TypedTargetFormPlot.PeaksVisible = _TypedSourceFormPlot.PeaksVisible;

			// Only the connection-line, positive-peak and negative-peak pens are copied. Each one
			// is looked up by the key that the source magazine maps that name to.
			TypedTargetFormPlot.PenMagazine.UpdateMagazineEntryFrom(_TypedSourceFormPlot.PenMagazine,
															  _TypedSourceFormPlot.PenMagazine.GetMappedKey("ConnectionLinePen"));

			TypedTargetFormPlot.PenMagazine.UpdateMagazineEntryFrom(_TypedSourceFormPlot.PenMagazine,
															  _TypedSourceFormPlot.PenMagazine.GetMappedKey("PositivePeakPen"));

			TypedTargetFormPlot.PenMagazine.UpdateMagazineEntryFrom(_TypedSourceFormPlot.PenMagazine,
															  _TypedSourceFormPlot.PenMagazine.GetMappedKey("NegativePeakPen"));
		}
	}
}
