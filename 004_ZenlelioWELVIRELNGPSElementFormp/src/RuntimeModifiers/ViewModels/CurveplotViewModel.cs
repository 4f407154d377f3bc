/*
 * Ties the curve-plot view model to the curve profile plot, curve point and curve geometry types;
 * all of its behaviour comes from the generic base.
 */
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;

using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class CurveplotViewModel : CurveplotBaseViewModel<CurveProfilePlot, CurvePoint, CurveGeometry>
    {
		#region Constructors

		public CurveplotViewModel(IRuntimeModifierProvider runtimeModifierProvider)
			: base(runtimeModifierProvider)
        {
        }

		#endregion
	}
}
