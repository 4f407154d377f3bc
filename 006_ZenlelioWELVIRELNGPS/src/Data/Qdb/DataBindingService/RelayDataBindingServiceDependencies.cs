/*
 * Implements the data-binding dependencies by forwarding each request to one of two delegates
 * supplied at construction. One returns deviation display settings for a search-criteria selector,
 * and the other returns a measurement view collection for a selector plus a filter list.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    public struct RelayDataBindingServiceDependencies : IDataBindingServiceDependencies
    {
        private readonly System.Func<SearchCriteriaSelector, ShowDeviationsConfig> _DeviationSettingsHandler;
        private readonly Func<SearchCriteriaSelector, List<IPlotDataFilter>, IMeasurementViewCollection> _MeasurementsHandler;

        public RelayDataBindingServiceDependencies(
            Func<SearchCriteriaSelector, ShowDeviationsConfig> deviationSettingsHandler,
            Func<SearchCriteriaSelector, List<IPlotDataFilter>, IMeasurementViewCollection> measurementsHandler)
        {
            // Both handlers are checked here so that the forwarding methods can invoke them
            // without null checks; a null argument throws ArgumentNullException.
            _DeviationSettingsHandler = deviationSettingsHandler ?? throw new ArgumentNullException(nameof(deviationSettingsHandler));
            _MeasurementsHandler = measurementsHandler ?? throw new ArgumentNullException(nameof(measurementsHandler));
        }

        public ShowDeviationsConfig GetDeviationSettingsForSelector(SearchCriteriaSelector searchCriteriaSelector)
        {
            return _DeviationSettingsHandler.Invoke(searchCriteriaSelector);
        }

        public IMeasurementViewCollection GetMeasurementsForSelector(SearchCriteriaSelector searchCriteriaSelector, List<IPlotDataFilter> filter)
        {
            // The filter list is passed through unchanged, so what it may contain, and whether
            // null is accepted, is left to the handler.
            return _MeasurementsHandler.Invoke(searchCriteriaSelector, filter);
        }
    }
}
