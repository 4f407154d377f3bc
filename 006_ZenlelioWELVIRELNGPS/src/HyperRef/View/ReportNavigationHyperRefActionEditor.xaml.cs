using System;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.ReportNavigationHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ViewModel.ReportNavigationHyperRefActionViewModel"/>) as data
	/// context; it binds the report path, the one-based start page, the new instance flag, the data binding
	/// taken over, the search criteria mode, the favourite and the page filters.
	/// </summary>
	public partial class ReportNavigationHyperRefActionEditor
	{
		public ReportNavigationHyperRefActionEditor()
		{
			InitializeComponent();

			ReportPathLabel.Text = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("ReportPathLabel.Text");
			PageLabel.Text = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("PageLabel.Text");
			PageFilterGroupsLabel.Text = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("PageFilterGroupsLabel.Text");
			PageFilterNamesLabel.Text = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("PageFilterNamesLabel.Text");
			PageFilterKeywordsLabel.Text = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("PageFilterKeywordsLabel.Text");
			NewMonitorInstanceBox.Content = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("NewMonitorInstanceBox.Text");
			SearchCriteriaModeLabel.Text = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("SearchCriteriaModeLabel.Text");
			FavoriteLabel.Text = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("FavoriteLabel.Text");
			ApplyDataBindingBox.Content = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("ApplyDataBindingBox.Text");
			UseMultiTypeBox.Content = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("UseMultiTypeBox.Text");
			UseDataNamesBox.Content = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("UseDataNamesBox.Text");
			UseInspectionPlanFilterBox.Content = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("UseInspectionPlanFilterBox.Text");
			UseAdvancedFilterBox.Content = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("UseAdvancedFilterBox.Text");
			FavoriteFromFileButton.Content = ResourceHelper.Get<ReportNavigationHyperRefActionEditor>("FavoriteFromFileButton.Text");
			SearchCriteriaModeList.ItemsSource = Enum.GetValues(typeof(ApplySearchCriteriaMode));
		}
	}
}
