/*
 * Maps a plot's error scaling factor onto a slider over a fixed, sorted set of factors. The
 * constructor builds the value array and then the major tick indices, and every tick property
 * reads that array. Setting a factor through either property switches off auto scaling, and the
 * auto command switches it back on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;


namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
    public class ScaleSelectionViewModel : ViewModelBase<FormplotBase>
    {
        #region Fields

        /// <summary>
        /// Sorted, distinct factors; null until GenerateTicks runs in the constructor.
        /// </summary>
        private double[] _ErrorScalingValues;

        #endregion

        /// <summary>
        /// Holds positions in _ErrorScalingValues rather than factor values.
        /// </summary>
        public DoubleCollection GetTicks { get; } = new DoubleCollection();

        #region Constructors

        public ScaleSelectionViewModel(FormplotBase plot, IMessenger messenger = null) : base(plot, messenger)
        {
            // Computed once here: true unless auto scaling is on with a factor of 1.
            bool isEnabled = !plot.ErrorScaling.Auto || !plot.ErrorScaling.Factor.IsEqualTo(1);

            IsEnabled = isEnabled;

            GenerateTicks();
            GenerateTickMarks();
        }

        #endregion Constructors

        #region Properties

        public ICommand AutoScaleCommand => new RelayCommand(ActivateAutoScale);

        public double ErrorScalingFactor
        {
            get => Model.ErrorScaling.Factor;
            set
            {
                // Any explicit factor switches auto scaling off.
                Model.ErrorScaling.Auto = false;
                Model.ErrorScaling.Factor = value;
                
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ErrorScalingTick));
            }
        }

        public int ErrorScalingTick
        {
            get
            {
                // The factor is truncated before lookup, so 7.9 matches index 6 (value 7).
                int index = System.Array.IndexOf(_ErrorScalingValues, (double)(int)Model.ErrorScaling.Factor);
                if (index >= 0 && index < _ErrorScalingValues.Length)
                {
                    return index;
                }

                // Otherwise returns the index just below the first larger value: 12 set later
                // finds 15 at index 10 and returns 9 (value 10); anything above the maximum
                // returns the last index.
                for (int i = 0; i < _ErrorScalingValues.Length; i++)
                {
                    if (_ErrorScalingValues[i].IsGreaterThan(ErrorScalingFactor))
                    {
                        return System.Math.Max(0, i - 1);
                    }
                }

                return _ErrorScalingValues.Length - 1;
            }
            set
            {
                // Indices outside the array are ignored.
                int index = value;
                if (index >= 0 && index < _ErrorScalingValues.Length)
                {
                    ErrorScalingFactor = _ErrorScalingValues[index];
                    RaisePropertyChanged();
                }
            }
        }

        public int ErrorScalingTickCount => _ErrorScalingValues.Length - 1;

        public bool IsEnabled { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Leaves the stored factor untouched and only notifies both properties.
        /// </summary>
        private void ActivateAutoScale()
        {
            Model.ErrorScaling.Auto = true;
            RaisePropertyChanged(nameof(ErrorScalingTick));
            RaisePropertyChanged(nameof(ErrorScalingFactor));
        }

        /// <summary>
        /// Steps 1..10 by 1, then 10..100, 100..1000 and 1000..10000 by half steps of each decade,
        /// and 20000..200000 by 10000. That gives 83 values after removing duplicates, plus the
        /// starting factor when it is not already one of them.
        /// </summary>
        private void GenerateTicks()
        {
            List<double> errorScalingValuesList = new List<double> { Model.ErrorScaling.Factor };
            foreach (int errorFactor in new[] { 1, 10, 100, 1000, 20000 })
            {
                double value = 1;
                do
                {
                    errorScalingValuesList.Add(value * errorFactor);
                    value += errorFactor == 1 ? 1 : 0.5;
                } while (value.IsLessThanOrEqualTo(10));
            }
            _ErrorScalingValues = errorScalingValuesList.Distinct().OrderBy(v => v).ToArray();
        }

        /// <summary>
        /// With 83 values the major ticks fall at indices 9, 27, 45, 64 and 82; a starting factor
        /// not in the set shifts the indices above its position by one.
        /// </summary>
        private void GenerateTickMarks()
        {
            GetTicks.Add(System.Array.IndexOf(_ErrorScalingValues, 10d));
            GetTicks.Add(System.Array.IndexOf(_ErrorScalingValues, 100d));
            GetTicks.Add(System.Array.IndexOf(_ErrorScalingValues, 1000d));
            GetTicks.Add(System.Array.IndexOf(_ErrorScalingValues, 20000d));
            GetTicks.Add(_ErrorScalingValues.Length - 1);
        }
        #endregion Methods
    }
}
