using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.EditableMeasurementHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.EditableMeasurementHyperRefActionViewModel"/>) as data
	/// context; the list picks its Type.
	/// </summary>
	public partial class EditableMeasurementHyperRefActionEditor
	{
		public EditableMeasurementHyperRefActionEditor()
		{
			InitializeComponent();

			TypeLabel.Text = ResourceHelper.Get<EditableMeasurementHyperRefActionEditor>("TypeLabel.Text");
			TypeList.ItemsSource = Enum.GetValues(typeof(EditableMeasurementHyperRefActionType));
		}
	}
}
