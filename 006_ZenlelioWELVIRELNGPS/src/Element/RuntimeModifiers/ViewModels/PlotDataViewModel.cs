using System;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels
{
	/// <summary>
	/// Runtime modifier of elements that show plot data (the interactive CAD image): holds the
	/// element's plot data, fetched through the plot data service when the context is applied.
	/// </summary>
	public class PlotDataViewModel : ViewModelBase, IRuntimeModifier
	{
		private readonly IPlotDataService _PlotDataService;
		private PlotData _Data;

		public PlotDataViewModel(IPlotDataService plotDataService)
		{
			_PlotDataService = plotDataService ?? throw new ArgumentNullException(nameof(plotDataService));
		}

		public Element Element { get; private set; }

		public PlotData Data
		{
			get => _Data;
			private set => Set(ref _Data, value);
		}

		public void ApplyContext(Element element, IMessenger messenger)
		{
			Element = element ?? throw new ArgumentNullException(nameof(element));
			Data = _PlotDataService.GetPlotData(element);
		}
	}
}
