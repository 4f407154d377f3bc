using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.HyperRef;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using DataBinding = Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using MeasurementSearchCriteria = Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	/// <summary>
	/// Contains information about the current report navigation.
	/// </summary>
	public class ReportNavigationData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ReportNavigationData"/> class.
		/// </summary>
		/// <param name="baseReport">The report holding the <see cref="DataProvider"/> to base the new <see cref="DataProvider"/> on. If the <see cref="DataProvider"/> routine <see cref="SearchCriterion"/> is <c>false</c> this parameter can be set to <c>null</c>.</param>
		/// <param name="searchCriterion">The search criterion to base the new <see cref="DataProvider"/>'s search criterion on. If all values of this parameter are <c>null</c> the <see cref="DataProvider"/>'s search criterion will not be modified. If <paramref name="searchCriterion">searchCriterion</paramref> is <c>null</c> the <see cref="DataProvider"/>s search criterion is also not modified</param>
		/// <param name="applyDataBindingSettings">The settings for applying the data binding or <c>null</c> if the data binding should not be changed.</param>
		/// <param name="pageFilterSettings">The settings for applying the page filter or <c>null</c> if the filter should not be changed.</param>
		public ReportNavigationData(Report baseReport, MeasurementSearchCriteria.SearchCriterion searchCriterion, ApplyDataBindingSettings applyDataBindingSettings, PageFilterSettings pageFilterSettings = null)
		{
			this.BaseReport = baseReport;
			this.SearchCriterion = searchCriterion;
			this.ApplyDataBindingSettings = applyDataBindingSettings;
			this.PageFilterSettings = pageFilterSettings;
		}


		/// <summary>
		/// Gets the report holding the <see cref="DataProvider"/> to base the new <see cref="DataProvider"/> on.
		/// </summary>
		/// <value>The base report.</value>
		public Report BaseReport { get; }


		/// <summary>
		/// Gets the settings for applying the data binding.
		/// </summary>
		/// <remarks>Set to <c>null</c> if this data should not be changed.</remarks>
		/// <value>The apply data binding settings.</value>
		public ApplyDataBindingSettings ApplyDataBindingSettings { get; }


		/// <summary>
		/// Gets the search criterion to use for navigation.
		/// </summary>
		/// <value>The search criterion to use for navigation.</value>
		public MeasurementSearchCriteria.SearchCriterion SearchCriterion { get; }

		/// <summary>
		/// Gets the settings for appying the page filter.
		/// </summary>
		/// <value>The apply page filter settings.</value>
		public PageFilterSettings PageFilterSettings { get; }


		/// <summary>
		/// Creates a <see cref="ReportNavigationData"/> from an <see cref="Element">Element</see>.
		/// </summary>
		/// <param name="ownerElement">The element the source position should be calculated from.</param>
		/// <param name="instanceResolver">The instance resolver.</param>
		/// <param name="reportNavigationDataProvider">The<see cref="IReportNavigationDataProvider"/> assciated with the hyberref link that determines how the information for a <see cref="ReportNavigationData"/> is generated.</param>
		/// <returns>
		/// A <see cref="ReportNavigationData"/> object containing information about the
		/// source position of the Element. Or <c>null</c> if no source position for the Element could be determined.
		/// </returns>
		public static ReportNavigationData CreateReportNavigationDataFromOwnerElement(
			Zenlelio.WELVIREL.NGPS.Element.Element ownerElement, IInstanceResolver instanceResolver, IReportNavigationDataProvider reportNavigationDataProvider)
		{
			// Without a report for the element or a provider, nothing can be derived, and callers
			// get null.
			if (ownerElement?.Page?.Report == null
				|| reportNavigationDataProvider == null)
				return null;

			ApplyDataBindingSettings applyDataBindingSettings = null;
			if (reportNavigationDataProvider.ApplyDatabindingFromSourceElement)
				applyDataBindingSettings = new ApplyDataBindingSettings(
					instanceResolver, ownerElement, reportNavigationDataProvider.UseMultiType,
					reportNavigationDataProvider.UseDataNames, reportNavigationDataProvider.UseInspectionPlanFilter,
					reportNavigationDataProvider.UseAdvancedFilter);

			var baseReport = ownerElement.Page.Report;
			MeasurementSearchCriteria.SearchCriteriaDescription searchCriteriaDescription = null;
			// In ApplySearchCriteriaMode.None no description is set, so the criterion stays null.
			switch (reportNavigationDataProvider.ApplySearchCriteriaMode)
			{
				// Uses the criteria of the base page of the clicked element's page, not of the
				// element itself.
				case ApplySearchCriteriaMode.Page:
					searchCriteriaDescription = baseReport.DataProvider.SearchCriteriaManager.GetBaseSearchCriteria(ownerElement.Page.GetBasePage());
					break;
				case ApplySearchCriteriaMode.Element:
					searchCriteriaDescription = ReportNavigationSearchCriteria.Create(ownerElement,
						baseReport.DataProvider.InspectionPlanService, baseReport.DataProvider.MeasurementService, baseReport.DataProvider.SearchCriteriaManager);
					break;
				case ApplySearchCriteriaMode.Msel:
					if (reportNavigationDataProvider.Favorite != null)
						searchCriteriaDescription = reportNavigationDataProvider.Favorite.FavoriteContext.CommonSearchCriteria;

					break;
			}

			// The base report is kept only when there is data binding or search criteria to carry
			// over. ApplyNavigationData(Report) uses its presence to decide whether to clone the
			// data provider.
			var navigationData = new ReportNavigationData(reportNavigationDataProvider.ApplyDatabindingFromSourceElement || reportNavigationDataProvider.ApplySearchCriteriaMode != ApplySearchCriteriaMode.None ? baseReport : null,
				searchCriteriaDescription != null ? new MeasurementSearchCriteria.SearchCriterion(searchCriteriaDescription) : null,
				applyDataBindingSettings, new PageFilterSettings(reportNavigationDataProvider.PageFilterGroups, reportNavigationDataProvider.PageFilterNames, reportNavigationDataProvider.PageFilterKeywords));

			return navigationData;
		}


		/// <summary>
		/// Applies the navigation data to the report.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">report is null</exception>
		/// <param name="report">The report the navigation data should be applied.</param>
		public void ApplyNavigationData(Report report)
		{
			if (report == null)
				throw new ArgumentNullException(nameof(report));


			// Without a base report the data provider is left as is, and an empty description
			// serves as the template for the criterion.
			MeasurementSearchCriteria.SearchCriterion searchCriterion = BaseReport != null
				? this.CloneDataProvider(report)
				: new MeasurementSearchCriteria.SearchCriterion(new MeasurementSearchCriteria.SearchCriteriaDescription());

			// Data binding goes first, then the search criterion, then the page filter. The search
			// criterion step always switches the report to global mode when it has a criterion to
			// apply.
			this.ApplyDataBinding(report);
			this.ApplySearchCriterion(report, searchCriterion);
			this.ApplyPageFilter(report);
		}


		/// <summary>
		/// Performs the clone of the data provider.
		/// </summary>
		/// <param name="report">The report to apply the cloned data provider to.</param>
		/// <returns>The per page search criterion of the first page </returns>
		private MeasurementSearchCriteria.SearchCriterion CloneDataProvider(Report report)
		{
			MeasurementSearchCriteria.SearchCriteriaMode searchCriteriaMode = report.DataProvider.SearchCriteriaManager.SearchCriteriaMode;
			var perPageSearchCriteria = new Dictionary<Page, MeasurementSearchCriteria.SearchCriterion>();
			// In global mode only the first page is read, because one criterion serves every page.
			// If the report has no pages, the dictionary stays empty and First() below throws.
			foreach (Page page in report.Pages.AllPages)
			{
				perPageSearchCriteria.Add(page, report.DataProvider.SearchCriteriaManager.GetPerPageSearchCriterion(page));
				if (searchCriteriaMode == MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly)
					break;
			}

			// Copying the base report's data provider replaces the target's search criteria, so
			// they are read into perPageSearchCriteria first and restored below; the target's mode
			// is also read before the copy for the same reason.
			this.BaseReport.CopyDataProviderTo(report);
			// The copied provider is initialized without a login context before use.
			report.DataProvider.Initialize(null, null, LoginRequestHandlerFactory.CreateWithoutContext());
			foreach (Page page in report.Pages)
			{
				// The copied provider has no loaded data yet, so every page is marked to reload.
				page.DataState = PageDataState.NeedsData;
			}

			report.DataProvider.SearchCriteriaManager.SearchCriteriaMode = searchCriteriaMode;
			switch (searchCriteriaMode)
			{
				case MeasurementSearchCriteria.SearchCriteriaMode.UsePerPageSearchCriteria:
					foreach (KeyValuePair<Page, MeasurementSearchCriteria.SearchCriterion> pair in perPageSearchCriteria)
					{
						report.DataProvider.SearchCriteriaManager.SetPerPageSearchCriterion(pair.Key, pair.Value);
					}
					break;
				case MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly:
					report.DataProvider.SearchCriteriaManager.SetGlobalSearchCriterion(perPageSearchCriteria.First().Value);
					break;
				default:
					throw new InvalidOperationException($"Unknown search criteria mode: {searchCriteriaMode}");
			}

			// The first page's criterion becomes the template that ApplySearchCriterion(Report)
			// clones before putting in the navigation description, so options beyond the
			// description carry over from the target report.
			return perPageSearchCriteria.First().Value;
		}


		/// <summary>
		/// Applies the navigation data to the page.
		/// </summary>
		/// <exception cref="T:System.ArgumentNullException">page is null</exception>
		/// <param name="page">The page where to apply the data.</param>
		public void ApplyNavigationData(Page page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			// Unlike the report overload, this one neither clones the data provider nor applies
			// page filters. The criterion goes to the page or the global slot, depending on the
			// mode the page's manager already has.
			this.ApplySearchCriterion(page);
			this.ApplyDataBinding(page);
		}


		private void ApplySearchCriterion(Report report, MeasurementSearchCriteria.SearchCriterion originalSearchCriterion)
		{
			if (report == null)
				throw new ArgumentNullException(nameof(report));

			if (this.SearchCriterion == null)  // nothing to do
				return;

			var searchCriterion = originalSearchCriterion.Clone();
			searchCriterion.SetSearchCriteriaDescription(this.SearchCriterion.BaseSearchCriteriaDescription);

			// On report navigation a single global criterion replaces any per-page criteria the
			// report held.
			report.DataProvider.SearchCriteriaManager.SearchCriteriaMode = MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly;
			report.DataProvider.SearchCriteriaManager.SetGlobalSearchCriterion(searchCriterion);
		}


		private void ApplySearchCriterion(Page page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			if (this.SearchCriterion == null)  // nothing to do
				return;

			var searchCriterion = page.DataProvider.SearchCriteriaManager.GetPerPageSearchCriterion(page);
			searchCriterion.SetSearchCriteriaDescription(this.SearchCriterion.BaseSearchCriteriaDescription);

			// Any other mode leaves the stored criteria unchanged, even though the description was
			// set on the criterion that was read.
			switch (page.DataProvider.SearchCriteriaManager.SearchCriteriaMode)
			{
				case MeasurementSearchCriteria.SearchCriteriaMode.UsePerPageSearchCriteria:
					page.DataProvider.SearchCriteriaManager.SetPerPageSearchCriterion(page, searchCriterion);
					break;
				case MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly:
					page.DataProvider.SearchCriteriaManager.SetGlobalSearchCriterion(searchCriterion);
					break;
			}
		}


		private void ApplyDataBinding(Report report)
		{
			if (report == null)
				throw new ArgumentNullException(nameof(report));

			if (this.ApplyDataBindingSettings == null || this.ApplyDataBindingSettings.IsEmpty)  // nothing to do
				return;

			// The master page is merged too, so elements there pick up the same binding.
			this.MergeDataBinding(this.ApplyDataBindingSettings.DataBinding, report.MasterPage.PageRoot.DataBinding);

			// ToArray takes a snapshot of the pages before the loop merges into each page's
			// binding.
			foreach (var page in report.Pages.AllPages.ToArray())
			{
				this.MergeDataBinding(this.ApplyDataBindingSettings.DataBinding, page.PageRoot.DataBinding);
			}
		}


		private void ApplyDataBinding(Page page)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			if (this.ApplyDataBindingSettings == null || this.ApplyDataBindingSettings.IsEmpty)  // nothing to do
				return;

			this.MergeDataBinding(this.ApplyDataBindingSettings.DataBinding, page.PageRoot.DataBinding);
		}


		/// <summary>
		/// Each Use flag decides whether to take the source value or keep the target's own. The
		/// comparers are always taken from the source.
		/// </summary>
		private void MergeDataBinding(DataBinding.DataBinding fromDataBinding, DataBinding.DataBinding toDataBinding)
		{
			if (fromDataBinding == null)
				throw new ArgumentNullException(nameof(fromDataBinding));

			if (toDataBinding == null)
				throw new ArgumentNullException(nameof(toDataBinding));

			toDataBinding.MultiType = this.ApplyDataBindingSettings.UseMultiType ? fromDataBinding.MultiType : toDataBinding.MultiType;

			// Checked data names are always written back, even when the target keeps its own
			// names.
			toDataBinding.SetCheckedDataNames(this.ApplyDataBindingSettings.UseDataNames ? fromDataBinding.CheckedDataNames : toDataBinding.CheckedDataNames, false);

			toDataBinding.InspectionPlanFilter = this.ApplyDataBindingSettings.UseInspectionPlanFilter ? fromDataBinding.InspectionPlanFilter : toDataBinding.InspectionPlanFilter;

			toDataBinding.PlotDataFilters = this.ApplyDataBindingSettings.UseAdvancedFilter ? fromDataBinding.PlotDataFilters : toDataBinding.PlotDataFilters;

			toDataBinding.CharacteristicComparer = fromDataBinding.CharacteristicComparer;

			toDataBinding.InspectionPlanComparer = fromDataBinding.InspectionPlanComparer;
		}

		/// <summary>
		/// Applies the page filter to the report.
		/// </summary>
		/// <param name="report">The report the filter should be applied.</param>
		private void ApplyPageFilter(Report report)
		{
			if (report == null)
				throw new ArgumentNullException(nameof(report));

			// Each filter is replaced only when values are given. An empty or null array leaves
			// the report's existing filter in place rather than clearing it.
			if (this.PageFilterSettings?.PageFilterGroups != null && this.PageFilterSettings.PageFilterGroups.Length > 0)
				report.Pages.PageFilter.GroupFilter = new PageNameFilter(this.PageFilterSettings.PageFilterGroups);
			if (this.PageFilterSettings?.PageFilterNames != null && this.PageFilterSettings.PageFilterNames.Length > 0)
				report.Pages.PageFilter.NameFilter = new PageNameFilter(this.PageFilterSettings.PageFilterNames);
			if (this.PageFilterSettings?.PageFilterKeywords != null && this.PageFilterSettings.PageFilterKeywords.Length > 0)
				report.Pages.PageFilter.TagFilter = new PageNameFilter(this.PageFilterSettings.PageFilterKeywords);
		}
	}
}
