using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.PageNavigationHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.PageNavigationHyperRefActionViewModel"/>) as data context;
	/// it binds the one-based target page, the data binding taken over, the search criteria mode and the
	/// favourite.
	/// </summary>
	public partial class PageNavigationHyperRefActionEditor
	{
		public PageNavigationHyperRefActionEditor()
		{
			InitializeComponent();

			PageLabel.Text = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("PageLabel.Text");
			SearchCriteriaModeLabel.Text = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("SearchCriteriaModeLabel.Text");
			FavoriteLabel.Text = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("FavoriteLabel.Text");
			ApplyDataBindingBox.Content = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("ApplyDataBindingBox.Text");
			UseMultiTypeBox.Content = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("UseMultiTypeBox.Text");
			UseDataNamesBox.Content = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("UseDataNamesBox.Text");
			UseInspectionPlanFilterBox.Content = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("UseInspectionPlanFilterBox.Text");
			UseAdvancedFilterBox.Content = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("UseAdvancedFilterBox.Text");
			FavoriteFromFileButton.Content = ResourceHelper.Get<PageNavigationHyperRefActionEditor>("FavoriteFromFileButton.Text");
			SearchCriteriaModeList.ItemsSource = Enum.GetValues(typeof(ApplySearchCriteriaMode));
		}
	}
}
