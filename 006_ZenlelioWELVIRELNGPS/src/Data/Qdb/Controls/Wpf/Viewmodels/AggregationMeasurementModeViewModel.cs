/*
 * Pairs one aggregation measurement selection value with a localized display name. The name is
 * looked up through ResourceHelper, with the value's ToString as the key.
 */
using GalaSoft.MvvmLight;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AggregationMeasurementModeViewModel : ViewModelBase
    {
        #region Fields

        private AggregationMeasurementSelection _Value;
        private string _Name;

        #endregion

        public AggregationMeasurementModeViewModel([NotNull] AggregationMeasurementSelection model)
        {
            _Value = model;
            // The name is resolved only here. Assigning Value later does not refresh Name, so both
            // must be set together if the value changes.
            _Name = ResourceHelper.Get<AggregationMeasurementModeViewModel>(model.ToString());
        }

        #region Properties

        public AggregationMeasurementSelection Value
        {
            get
            {
                return _Value;
            }
            set
            {
                Set(ref _Value, value);
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                Set(ref _Name, value);
            }
        }

        #endregion
    }
}
