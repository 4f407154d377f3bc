using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.EditMeasurementHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.EditMeasurementHyperRefActionViewModel"/>) as data
	/// context; the list picks its Type.
	/// </summary>
	public partial class EditMeasurementHyperRefActionEditor
	{
		public EditMeasurementHyperRefActionEditor()
		{
			InitializeComponent();

			TypeLabel.Text = ResourceHelper.Get<EditMeasurementHyperRefActionEditor>("TypeLabel.Text");
			TypeList.ItemsSource = Enum.GetValues(typeof(EditMeasurementHyperRefActionType));
		}
	}
}
