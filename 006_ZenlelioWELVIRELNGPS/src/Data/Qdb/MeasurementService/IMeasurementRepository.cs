namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
    using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using PiWeb.InspectionPlan;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Interface for the measurement store.
    /// </summary>
    public interface IMeasurementRepository
    {
        /// <summary>
        /// Raised when stored measurement values change.
        /// </summary>
        event EventHandler<MeasurementValuesChangedEventArgs> MeasurementValuesChanged;

        #region Properties

        /// <summary>
        /// Gets the selectors that have measurement views.
        /// </summary>
        SearchCriteriaSelector[] MeasurementViewKeys { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Prepares the measurement data for the given page data binding information.
        /// </summary>
        /// <param name="pageDataBindingInformationTable">The page data binding information table.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        void PrepareMeasurementData(IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the measurement data for the given page data binding information, based on current search criteria and filter.
        /// </summary>
        /// <param name="pageDataBindingInformationTable">The dictionary of updated page data binding informations</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        void UpdateMeasurementData(IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation> pageDataBindingInformationTable, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the measurement views, according to new grouping criteria from the searchCriteria.
        /// </summary>
        /// <param name="page">The page.</param>
        void RefreshMeasurementGrouping(Page page);

        /// <summary>
        /// Gets the all measurement views for a given page and AMS ID.
        /// </summary>
        /// <param name="selector">The search criteria selector.</param>
        /// <returns>
        /// A collection of measurement data grouped according to pages.
        /// </returns>
        IMeasurementViewCollection GetAllMeasurementViews(SearchCriteriaSelector selector);

        /// <summary>
        /// Gets the filtered measurement views for a given search criteria selector, and filter.
        /// </summary>
        /// <param name="selector">The search criteria selector.</param>
        /// <param name="filters">The filter.</param>
        /// <param name="comparer">The measurement comparer.</param>
        /// <returns></returns>
        IMeasurementViewCollection GetFilteredMeasurementViews(SearchCriteriaSelector selector, List<IPlotDataFilter> filters, MeasurementComparer comparer);

        /// <summary>
        /// Determines whether the specified selector has measurement data.
        /// </summary>
        /// <param name="selector">The selector.</param>
        /// <returns>
        ///   <c>true</c> if the specified selector has measurement data; otherwise, <c>false</c>.
        /// </returns>
        bool HasMeasurementView(SearchCriteriaSelector selector);

        /// <summary>
        /// Gets a stored measurement by uuid.
        /// </summary>
        Measurement GetMeasurement(Guid measurementUuid);

        /// <summary>
        /// Gets all stored measurements.
        /// </summary>
        Measurement[] GetMeasurements();

        /// <summary>
        /// Removes all data. The overloads below narrow this to one page, or to one page and AMS.
        /// </summary>
        void Clear();

        void Clear(PageID pageID);

        void Clear(PageID pageID, AmsID amsID);
        #endregion
    }
}
