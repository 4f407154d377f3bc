using System;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class ControlChartLimitViewModel : ObservableViewModelBase<ControlChartLimitViewModel>
    {
        private double? _ComputedValue;

        public ControlChartLimitViewModel(IntervalLimitType type, double? computedValue, double? currentValue, ushort key, int sampleDecimals)
        {
            Type = type;
            ComputedValue = computedValue;
            CurrentValue = currentValue;
            Key = key;
            SampleDecimals = sampleDecimals;
        }

        /// <summary>
        /// Gets the limit type.
        /// </summary>
        public IntervalLimitType Type { get; }

        /// <summary>
        /// Gets or sets the computed value of this limit.
        /// </summary>
        public double? ComputedValue
        {
            get { return _ComputedValue; }
            set { Set(ref _ComputedValue, value); }
        }

        /// <summary>
        /// The user selected location.
        /// </summary>
        public double? CurrentValue { get; }

        /// <summary>
        /// The user selected key.
        /// </summary>
        public ushort? Key { get; }

        public int SampleDecimals { get; }

        /// <summary>
        /// Gets the relative value.
        /// </summary>
        public double RelativeValue
        {
            get
            {
                // With both values present the result is the offset of the computed limit from the
                // user location, e.g. computed 10.5 and current 10.0 give 0.5.
                if (CurrentValue.HasValue && ComputedValue.HasValue)
                    return ComputedValue.Value - CurrentValue.Value;

                // With neither value set there is no offset, so zero is shown instead of a missing
                // value.
                if (!CurrentValue.HasValue && !ComputedValue.HasValue)
                    return 0.0;

                // With only one value set this yields the computed value, or zero when only the
                // current value exists.
                return ComputedValue.GetValueOrDefault();
            }
        }

        /// <summary>
        ///     Raises special changed events
        /// </summary>
        public void RaiseChanged()
        {
            RaiseNext();
        }
    }
}
