/*
 * Holds the list of aggregation measurement mode items and the item currently chosen from it.
 * Listeners subscribe to SelectedAggregationMeasurementModeChanged to react to a new choice
 * instead of watching property notifications. The list and the selection are set independently, so
 * the selection is not checked against the list.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AggregationMeasurementModeSelectionViewModel : ViewModelBase<IEnumerable<AggregationMeasurementSelection>>
    {
        #region Fields

        private IEnumerable<AggregationMeasurementModeViewModel> _AggregationMeasurementModeModeViewModels;
        private AggregationMeasurementModeViewModel _Selection;

        #endregion

        #region Properties

        public IEnumerable<AggregationMeasurementModeViewModel> AggregationMeasurementModeModeViewModels
        {
            get
            {
                return _AggregationMeasurementModeModeViewModels;
            }
            set
            {
                Set(ref _AggregationMeasurementModeModeViewModels, value);
            }
        }

        public AggregationMeasurementModeViewModel Selection
        {
            get
            {
                return _Selection;
            }
            set
            {
                // The event follows the property notification and is raised only when Set reports
                // a change, so assigning the same item again notifies nobody.
                if (Set(ref _Selection, value))
                {
                    SelectedAggregationMeasurementModeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> SelectedAggregationMeasurementModeChanged;

        #endregion
    }
}
