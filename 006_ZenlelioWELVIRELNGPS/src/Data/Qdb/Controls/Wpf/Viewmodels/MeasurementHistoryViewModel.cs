/*
 * Turns a set of measurements into three time-ordered point series for a chart, built from the
 * InTolerance, OutOfWarning and OutOfTolerance values of each measurement. The times of the
 * earliest and latest measurement are exposed as the axis range. Initialize does all the work and
 * replaces each series with a single assignment.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

    public class MeasurementHistoryViewModel : ViewModelBase
    {
        private DateTime _Stop;
        private DateTime _Start;
        private IList<Point> _InTolerance;
        private IList<Point> _OutOfWarning;
        private IList<Point> _OutOfTolerance;

        public DateTime Start
        {
            get => _Start;

            private set
            {
                if (Set(ref _Start, value))
                {
                    RaisePropertyChanged(nameof(Minimum));
                }
            }
        }

        public DateTime Stop
        {
            get => _Stop;

            private set
            {
                if (Set(ref _Stop, value))
                {
                    RaisePropertyChanged(nameof(Maximum));
                }
            }
        }

        /// <summary>
        /// The range bounds are tick counts stored as doubles, on the same scale as the X values of
        /// the points, and TicksToDateTimeConverter can turn them back into dates.
        /// </summary>
        public double Minimum => Start.Ticks;

        public double Maximum => Stop.Ticks;

        public IList<Point> InTolerance
        {
            get => _InTolerance;

            private set => Set(ref _InTolerance, value);
        }

        public IList<Point> OutOfWarning
        {
            get => _OutOfWarning;

            private set => Set(ref _OutOfWarning, value);
        }

        public IList<Point> OutOfTolerance
        {
            get => _OutOfTolerance;

            private set => Set(ref _OutOfTolerance, value);
        }

        public void Initialize(IEnumerable<MeasurementViewModel> measurements)
        {
            // Sorting ascending makes the first and last elements the earliest and latest times; a
            // null input is handled like an empty one.
            var orderedMeasurements = measurements?.OrderBy(m => m.TimeOrCreationDate).ToArray();

            if (orderedMeasurements == null || orderedMeasurements.Length == 0)
            {
                // Empty input clears the series but keeps Start and Stop from any earlier call.
                InTolerance = new List<Point>();
                OutOfWarning = new List<Point>();
                OutOfTolerance = new List<Point>();
                return;
            }

            Start = orderedMeasurements[0].TimeOrCreationDate;
            Stop = orderedMeasurements[orderedMeasurements.Length - 1].TimeOrCreationDate;

            var inTolerance = new List<Point>(orderedMeasurements.Length);
            var outOfWarning = new List<Point>(orderedMeasurements.Length);
            var outOfTolerance = new List<Point>(orderedMeasurements.Length);

            foreach (var measurement in orderedMeasurements)
            {
                var ticks = measurement.TimeOrCreationDate.Ticks;
                // X is the measurement time in ticks and Y is the measurement's value for that
                // series; measurements with equal times give points that share an X value.
                inTolerance.Add(new Point(ticks, measurement.InTolerance));
                outOfWarning.Add(new Point(ticks, measurement.OutOfWarning));
                outOfTolerance.Add(new Point(ticks, measurement.OutOfTolerance));
            }

            // Each list is complete before it is assigned, so each property raises its change only
            // once, with a finished series.
            InTolerance = inTolerance;
            OutOfWarning = outOfWarning;
            OutOfTolerance = outOfTolerance;
        }
    }
}
