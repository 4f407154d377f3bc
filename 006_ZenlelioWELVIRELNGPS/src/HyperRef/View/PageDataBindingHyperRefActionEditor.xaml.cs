using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.PageDataBindingHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.PageDataBindingHyperRefActionViewModel"/>) as data
	/// context; the check boxes set the interactive mode and the flags of the page filter type.
	/// </summary>
	public partial class PageDataBindingHyperRefActionEditor
	{
		public PageDataBindingHyperRefActionEditor()
		{
			InitializeComponent();

			InteractiveBox.Content = ResourceHelper.Get<PageDataBindingHyperRefActionEditor>("InteractiveBox.Text");
			CharacteristicSortingBox.Content = ResourceHelper.Get<PageDataBindingHyperRefActionEditor>("CharacteristicSortingBox.Text");
			MeasurementSortingBox.Content = ResourceHelper.Get<PageDataBindingHyperRefActionEditor>("MeasurementSortingBox.Text");
			CharacteristicFilterBox.Content = ResourceHelper.Get<PageDataBindingHyperRefActionEditor>("CharacteristicFilterBox.Text");
			MeasurementFilterBox.Content = ResourceHelper.Get<PageDataBindingHyperRefActionEditor>("MeasurementFilterBox.Text");
		}
	}
}
