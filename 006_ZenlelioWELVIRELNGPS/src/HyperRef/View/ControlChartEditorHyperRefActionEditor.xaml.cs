using System;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Statistics;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.ControlChartEditorHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.ControlChartEditorHyperRefActionViewModel"/>) as data
	/// context; the list picks its Type.
	/// </summary>
	public partial class ControlChartEditorHyperRefActionEditor
	{
		public ControlChartEditorHyperRefActionEditor()
		{
			InitializeComponent();

			TypeLabel.Text = ResourceHelper.Get<ControlChartEditorHyperRefActionEditor>("TypeLabel.Text");
			TypeList.ItemsSource = Enum.GetValues(typeof(ControlChartType));
		}
	}
}
