/*
 * Ties the flush-gap plot view model to the flush-gap plot, point and geometry types; all of its
 * behaviour comes from the generic base.
 */
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;

using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class FlushGapPlotViewModel : CurveplotBaseViewModel<FlushGapPlot, FlushGapPoint, FlushGapGeometry>
    {
		#region Constructors

		public FlushGapPlotViewModel(IRuntimeModifierProvider runtimeModifierProvider)
			: base(runtimeModifierProvider)
        {
        }

		#endregion
	}
}
