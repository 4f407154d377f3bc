/*
 * Ties the fillet-plot view model to the fillet plot, fillet point and fillet geometry types; all
 * of its behaviour comes from the generic base.
 */
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;

using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class FilletPlotViewModel : CurveplotBaseViewModel<FilletPlot, FilletPoint, FilletGeometry>
    {
		#region Constructors

		public FilletPlotViewModel(IRuntimeModifierProvider runtimeModifierProvider)
			: base(runtimeModifierProvider)
        {
        }

		#endregion
	}
}
