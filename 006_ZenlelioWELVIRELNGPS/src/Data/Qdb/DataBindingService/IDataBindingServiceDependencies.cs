namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
    using System.Collections.Generic;

    /// <summary>
    /// An interface which tells the data binding service where to get additional data from.
    /// </summary>
    public interface IDataBindingServiceDependencies
    {
        #region Functions

        /// <summary>
        /// Gets the deviation settings for a specific selector.
        /// </summary>
        /// <param name="searchCriteriaSelector">The search criteria selector.</param>
        /// <returns><see cref="ShowDeviationsConfig"/>.</returns>
        ShowDeviationsConfig GetDeviationSettingsForSelector(SearchCriteriaSelector searchCriteriaSelector);

        /// <summary>
        /// Gets the measurements for a search criteria selector with applied filters.
        /// </summary>
        /// <param name="searchCriteriaSelector">The search criteria.</param>
        /// <param name="filter">The filter to apply.</param>
        /// <returns>A view on the filtered measurements.</returns>
        IMeasurementViewCollection GetMeasurementsForSelector(SearchCriteriaSelector searchCriteriaSelector, List<IPlotDataFilter> filter);

        #endregion
    }
}
