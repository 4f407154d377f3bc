using System;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels
{
	/// <summary>
	/// The view model of the info table setup window: the setup being edited (a copy, written
	/// back by the property when the window closes with OK) and the plot it belongs to.
	/// </summary>
	public class InfoTableSetupViewModel : ViewModelBase
	{
		public InfoTableSetupViewModel(InfoTableSetup setup, Element plot)
		{
			Setup = setup ?? throw new ArgumentNullException(nameof(setup));
			Plot = plot;
		}

		public InfoTableSetup Setup { get; }

		/// <summary>
		/// The plot whose table is set up, or null.
		/// </summary>
		public Element Plot { get; }
	}
}
