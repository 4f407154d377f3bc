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

    /// <summary>
    /// Interface for the service that provides the measurements.
    /// </summary>
    public interface IMeasurementService
    {
        #region Events

        /// <summary>
        /// Raised when measurement values change; forwarded from the repository.
        /// </summary>
        event EventHandler<MeasurementValuesChangedEventArgs> MeasurementValuesChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the selectors that data is held for.
        /// </summary>
        SearchCriteriaSelector[] SearchCriteriaSelectors { get; }
        /// <summary>
        /// Gets every measurement loaded for all selectors.
        /// </summary>
        Measurement[] AllMeasurements { get; }
        /// <summary>
        /// Looks up a loaded measurement by uuid.
        /// </summary>
        Measurement this[Guid measurementUuid] { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the all <see cref="IMeasurementViewCollection"/> for a given page and AMS ID.
        /// </summary>
        /// <param name="selector">The search criteria selector.</param>
        /// <returns>
        /// A collection of measurement data grouped according to pages.
        /// </returns>
        IMeasurementViewCollection GetAllMeasurements(SearchCriteriaSelector selector);

        /// <summary>
        /// Determines whether the specified selector has measurement data.
        /// </summary>
        /// <param name="selector">The selector.</param>
        /// <returns>
        ///   <c>true</c> if the specified selector has measurement data; otherwise, <c>false</c>.
        /// </returns>
        bool ContainsData(SearchCriteriaSelector selector);

        /// <summary>
        /// Gets the filtered measurements for the specified parent part.
        /// </summary>
        /// <param name="dataBindingSource">The data binding source from which to get the measurements.</param>
        /// <returns>The measurement views for the given element</returns>
        IMeasurementViewCollection GetMeasurements(IDataBindingSource dataBindingSource);

        /// <summary>
        /// Gets the view for the currently selected measurement index of the binding.
        /// </summary>
        IMeasurementView GetCurrentMeasurement(IDataBindingSource dataBindingSource);

        /// <summary>
        /// Gets the filtered measurements for the specified parent part.
        /// This method does not use the current measurement index to retrieve the selected measurements.
        /// </summary>
        /// <param name="element">The element for that the measurements should be received</param>
        /// <param name="measurementIndex">Index of the measurement.</param>
        /// <returns>The filtered measurement for the specified element.</returns>
        IMeasurementViewCollection GetMeasurementsByIndex(IDataBindingSource element, int? measurementIndex);

        /// <summary>
        /// Gets the filtered measurements for the specified <paramref name="searchCriteriaSelector"/>.
        /// </summary>
        /// <param name="searchCriteriaSelector">The search criteria.</param>
        /// <param name="measurementFilters">The measurement filters.</param>
        /// <param name="comparer">The measurement comparer.</param>
        /// <returns>The resulting <see cref="IMeasurementViewCollection"/>.</returns>
        IMeasurementViewCollection GetFilteredMeasurements(SearchCriteriaSelector searchCriteriaSelector, List<IPlotDataFilter> measurementFilters, MeasurementComparer comparer);

        #endregion
    }
}
