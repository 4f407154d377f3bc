/*
 * Adds a projection-plane setting on top of the shared formplot runtime-modifier view model, for
 * curve-like plot elements generic over plot, point and geometry types. ApplyContext checks and
 * stores the curve element, then passes the element to the base, which builds the sub view models.
 * ProjectionPlane reads and writes straight through to that stored element, so it can only be used
 * after ApplyContext has run.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.NGPS.RuntimeModifier;

using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class CurveplotBaseViewModel<TPlot, TPoint, TGeometry> : FormplotBaseViewModel
		where TPlot     : Formplot<TPoint, TGeometry>, new()
		where TPoint    : CurvePointBase<TPoint, TGeometry>, new()
		where TGeometry : CurveGeometry, new()
	{
		#region Members

		CurveplotElementBase<TPlot, TPoint, TGeometry> _Curve;

		#endregion

		#region Constructors

		protected CurveplotBaseViewModel(IRuntimeModifierProvider runtimeModifierProvider)
			: base(runtimeModifierProvider)
		{
		}

		#endregion

		#region Properties

		public ProjectionPlane ProjectionPlane
		{
			get
			{
				return _Curve.ProjectionPlane;
			}
			set
			{
				_Curve.ProjectionPlane = value;
				// The string must match the property name, or bindings on ProjectionPlane will not
				// refresh.
				RaisePropertyChanged("ProjectionPlane");
			}
		}

		#endregion

		#region Methods

		public override void ApplyContext(Element element, IMessenger messenger)
		{
			var curve = element as CurveplotElementBase<TPlot, TPoint, TGeometry>;
			// A wrong element type throws here, before _Curve or any base state is changed.
			if (curve == null)
				throw new ArgumentException("Only elements inherite from \"" + typeof(CurveplotElementBase<TPlot, TPoint, TGeometry>).FullName + "\" supported.", "element");

			_Curve = curve;
			base.ApplyContext(element, messenger);
		}

		#endregion
	}
}
