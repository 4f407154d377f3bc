/*
 * Lets a WPF view choose between two kinds of date filter on a shared search description: a
 * last-N-intervals range and an explicit from/to span. Each kind is edited on its own cached
 * description object. Only the cache the user last touched is assigned to the model's
 * DateSearchCriteria, so switching back and forth keeps the values of both. Load seeds both caches
 * and the span dates from the model, once at construction and again whenever the model's Changed
 * event is raised by another party. TimeRangeDescription formats the cached last-N range, using
 * the measurement service when one is given, and is re-raised when measurements change. Cleanup
 * detaches both event subscriptions.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Model for ui objects to adjust the given date range
    /// </summary>
    public class DateSearchCriteriaViewModel : ViewModelBase<ISearchCriteriaDescription>
    {
        /// <summary>
        /// May be null; the range text is then computed with a null latest measurement time, and no
        /// measurement change notifications are received.
        /// </summary>
        private readonly IMeasurementAccessService _MeasurementAccessService;
        /// <summary>
        /// Cached last-N description that all last-N properties edit; it becomes the model's
        /// criteria only when IsLastNDateRange is set to true. Load replaces this initial instance
        /// during construction.
        /// </summary>
        private LastPeriodDateSearchCriteriaDescription _TempLastPeriodDateSearchCriteriaDescription = new LastPeriodDateSearchCriteriaDescription();
        /// <summary>
        /// Cached span description edited by the time-span properties; Load replaces it with the
        /// model's own span instance when the model holds one.
        /// </summary>
        private TimeSpanDateSearchCriteriaDescription _TempTimeSpanDateSearchCriteriaDescription = new TimeSpanDateSearchCriteriaDescription();

        /// <summary>
        /// Span dates shown in the view, kept separately from the cache so a side that is switched
        /// off still remembers its date; Load overwrites this default with today from midnight to
        /// the end of the day.
        /// </summary>
        private DateTime _TimespanFromDate = DateTime.Now;

        private DateTime _TimespanToDate = DateTime.Now;

        public DateSearchCriteriaViewModel([NotNull] ISearchCriteriaDescription model, IMeasurementAccessService measurementAccessService) : base(model)
        {
            // Seeds both caches and the span dates from the model's current criteria before any
            // event handler is attached.
            Load(Model.DateSearchCriteria);
            Model.Changed += ModelOnChanged;
            _MeasurementAccessService = measurementAccessService;
            if (_MeasurementAccessService != null)
            {
                _MeasurementAccessService.Changed += MeasurementsOnChanged;
            }
        }
        
        public IEnumerable<LastNDateIntervalType> AvailableDateIntervals
        {
            // Builds a new list of all enum values on every read.
            get { return Enum.GetValues(typeof(LastNDateIntervalType)).OfType<LastNDateIntervalType>().ToList(); }
        }

        /// <summary>
        /// A string with the currently selected or temporary cached date range
        /// </summary>
        public string TimeRangeDescription
        {
            // Always describes the cached last-N range, even while a time-span criteria is the one
            // assigned to the model.
            get { return GetLastNRangeAsString(); }
        }

        private string GetLastNRangeAsString()
        {
            // With no criteria on the model the description is empty, whatever the cached last-N
            // values are.
            if (Model.DateSearchCriteria == null)
            {
                return string.Empty;
            }

            LastNDateIntervalType interval = _TempLastPeriodDateSearchCriteriaDescription.Interval;
            StringBuilder stringBuilder = new StringBuilder();
            // Asks for the latest measurement matching a by-date search with the cached last-N
            // criteria. Without a service this is null, and that null is what GetStartDate and
            // GetEndDate receive.
            var latestMeasurement = _MeasurementAccessService?.GetLastMeasurementTime(new SearchCriteriaDescription
            {
                SearchStrategy = MeasurementSearchStrategy.ByDate,
                DateSearchCriteria = _TempLastPeriodDateSearchCriteriaDescription
            });
            // Days, weeks and months request an inclusive end limit, while other intervals request
            // an exclusive one; a null start or end falls back to DateTime.Now.
            DateTimeInterval dateIntervall = new DateTimeInterval(
                _TempLastPeriodDateSearchCriteriaDescription.GetStartDate(latestMeasurement) ?? DateTime.Now,
                _TempLastPeriodDateSearchCriteriaDescription.GetEndDate(latestMeasurement,
                    interval == LastNDateIntervalType.Days ||
                    interval == LastNDateIntervalType.Weeks ||
                    interval == LastNDateIntervalType.Months
                        ? RangeLimitType.Inclusive
                        : RangeLimitType.Exclusive) ?? DateTime.Now);

            switch (interval)
            {
                // Uses only the short time pattern, e.g. 14:00 - 15:00 in a 24-hour culture, so
                // the date itself is not shown.
                case LastNDateIntervalType.Minutes:
                case LastNDateIntervalType.Hours:
                    stringBuilder.Append(dateIntervall.From.ToString("t")).Append(" - ").Append(dateIntervall.To.ToString("t"));
                    break;

                case LastNDateIntervalType.Days:
                {
                    string from = dateIntervall.From.ToString("d");
                    string to = dateIntervall.To.ToString("d");
                    // A range within a single calendar day prints that date once instead of the
                    // same date twice with a dash.
                    if (string.Equals(from, to))
                    {
                        stringBuilder.Append(from);
                    }
                    else
                    {
                        stringBuilder.Append(from).Append(" - ").Append(to);
                    }
                    break;
                }
                case LastNDateIntervalType.Weeks:
                {
                    // Week numbers come from DateTimeTools.GetWeekOfYear and go through the
                    // WeekOfYearShort resource; week 10 to week 12 prints both labels, while a
                    // range inside one week prints a single label.
                    string from = ResourceHelper.Format<QdbResources>("WeekOfYearShort", DateTimeTools.GetWeekOfYear(dateIntervall.From));
                    string to = ResourceHelper.Format<QdbResources>("WeekOfYearShort", DateTimeTools.GetWeekOfYear(dateIntervall.To));
                    if (!from.Equals(to))
                    {
                        stringBuilder.Append(from).Append(" - ").Append(to);
                    }
                    else
                    {
                        stringBuilder.Append(from);
                    }
                    // After the week labels, the actual short dates follow in brackets, separated
                    // by two spaces.
                    stringBuilder.Append("  [").Append(dateIntervall.From.ToShortDateString()).Append(" - ").Append(dateIntervall.To.ToShortDateString()).Append("]");
                    break;
                }
                case LastNDateIntervalType.Months:
                {
                    // The "y" pattern gives the culture's year-month form, so a range inside one
                    // month prints a single label.
                    string from = dateIntervall.From.ToString("y");
                    string to = dateIntervall.To.ToString("y");
                    if (from.Equals(to))
                    {
                        stringBuilder.Append(from);
                    }
                    else
                    {
                        stringBuilder.Append(from).Append(" - ").Append(to);
                    }
                    break;
                }
                default:
                    // Any other interval value prints both full date-times in the current UI
                    // culture.
                    stringBuilder.Append(dateIntervall.From.ToString(CultureInfo.CurrentUICulture));
                    stringBuilder.Append(dateIntervall.To.ToString(CultureInfo.CurrentUICulture));
                    break;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Each assignment writes the model's criteria and raises the model's Changed with this
        /// view model as originator, which ModelOnChanged then ignores.
        /// </summary>
        private DateSearchCriteriaDescription DateSearchCriteria
        {
            get { return Model.DateSearchCriteria; }
            set
            {
                Model.DateSearchCriteria = value;
                Model.RaiseChanged(this);
            }
        }

        /// <summary>
        /// Only consider full intervals whithin lastN date range
        /// </summary>
        public bool IsFullIntervalOnly
        {
            get { return _TempLastPeriodDateSearchCriteriaDescription.ExcludeCurrentInterval; }
            set
            {
                // An unchanged value returns early, so no notification fires and the selection
                // does not switch to last-N.
                if (value.Equals(_TempLastPeriodDateSearchCriteriaDescription.ExcludeCurrentInterval))
                {
                    return;
                }

                _TempLastPeriodDateSearchCriteriaDescription.ExcludeCurrentInterval = value;
                RaisePropertyChanged();
                // Refreshes the range text, which depends on this flag, and then selects last-N,
                // so editing any last-N option makes it the active criteria.
                RaisePropertyChanged("TimeRangeDescription");
                IsLastNDateRange = true;
            }
        }

        /// <summary>
        /// lastN range is based on last measurement instead of now
        /// </summary>
        public bool IsBasedOnLastMeasurement
        {
            get { return _TempLastPeriodDateSearchCriteriaDescription.BasedOnLastMeasurement; }
            set
            {
                if (value.Equals(_TempLastPeriodDateSearchCriteriaDescription.BasedOnLastMeasurement))
                {
                    return;
                }
                _TempLastPeriodDateSearchCriteriaDescription.BasedOnLastMeasurement = value;
                RaisePropertyChanged();
                RaisePropertyChanged("TimeRangeDescription");
                IsLastNDateRange = true;
            }
        }

        /// <summary>
        /// Selected lastN date search criteria selected
        /// </summary>
        public bool IsLastNDateRange
        {
            // True only while the model holds a last-N description, whichever instance that is.
            get { return DateSearchCriteria is LastPeriodDateSearchCriteriaDescription; }
            set
            {
                // Setting false leaves the model untouched, because switching away happens through
                // the time-span setters. Either way the selection flags are re-raised so that
                // bound views refresh.
                if (value)
                {
                    DateSearchCriteria = _TempLastPeriodDateSearchCriteriaDescription;
                }
                RaisePropertyChanged();
                RaisePropertyChanged("IsTimespanDateRangeWithFrom");
                RaisePropertyChanged("IsTimespanDateRangeWithTo");
            }
        }

        /// <summary>
        /// timespan date range is selected by date from
        /// </summary>
        public bool IsTimespanDateRangeWithFrom
        {
            get
            {
                TimeSpanDateSearchCriteriaDescription current = DateSearchCriteria as TimeSpanDateSearchCriteriaDescription;
                // Each span side counts as selected only while a span criteria is active and the
                // cached bound for that side is set.
                return current != null && _TempTimeSpanDateSearchCriteriaDescription.StartTime != null;
            }
            set
            {
                // Turning the side on copies the shown from-date into the cache and assigns the
                // cache as criteria, which raises the model's Changed.
                if (value)
                {
                    _TempTimeSpanDateSearchCriteriaDescription.StartTime = _TimespanFromDate;
                    DateSearchCriteria = _TempTimeSpanDateSearchCriteriaDescription;
                }
                else if (IsTimespanDateRangeWithTo)
                {
                    // Turning the side off clears StartTime only while the to-side stays set, so a
                    // span never loses both bounds. Changed is raised directly because no new
                    // criteria is assigned.
                    _TempTimeSpanDateSearchCriteriaDescription.StartTime = null;
                    Model.RaiseChanged(this);
                }
                RaisePropertyChanged();
                RaisePropertyChanged("IsLastNDateRange");
            }
        }


        /// <summary>
        /// timespan date range is selected by date to
        /// </summary>
        public bool IsTimespanDateRangeWithTo
        {
            get
            {
                TimeSpanDateSearchCriteriaDescription current = DateSearchCriteria as TimeSpanDateSearchCriteriaDescription;
                return current != null && _TempTimeSpanDateSearchCriteriaDescription.EndTime != null;
            }
            set
            {

                if (value)
                {
                    // As in the from-date setter, EndTime is set before the criteria is assigned
                    // and its change raised.
                    _TempTimeSpanDateSearchCriteriaDescription.EndTime = _TimespanToDate;
                    DateSearchCriteria = _TempTimeSpanDateSearchCriteriaDescription;
                }
                else if (IsTimespanDateRangeWithFrom)
                {
                    // EndTime is cleared only while the from-side remains set, mirroring the
                    // from-side so that at least one bound is always present.
                    _TempTimeSpanDateSearchCriteriaDescription.EndTime = null;
                    Model.RaiseChanged(this);
                }
                RaisePropertyChanged();
                RaisePropertyChanged("IsLastNDateRange");
            }
        }

        /// <summary>
        /// The internval count of lastN date range
        /// </summary>
        public int LastNDateRangeCount
        {
            get { return _TempLastPeriodDateSearchCriteriaDescription.LastNValue; }
            set
            {
                if (value == _TempLastPeriodDateSearchCriteriaDescription.LastNValue)
                {
                    return;
                }
                // Follows the same order as the other last-N setters: update the cache, refresh
                // the range text, then make last-N the active criteria.
                _TempLastPeriodDateSearchCriteriaDescription.LastNValue = value;
                RaisePropertyChanged();
                RaisePropertyChanged("TimeRangeDescription");
                IsLastNDateRange = true;
            }
        }

        /// <summary>
        /// The lastN date search criteria selected interval 
        /// </summary>
        public LastNDateIntervalType SelectedLastNDateRangeInterval
        {
            get { return _TempLastPeriodDateSearchCriteriaDescription.Interval; }
            set
            {
                if (value == _TempLastPeriodDateSearchCriteriaDescription.Interval)
                {
                    return;
                }
                _TempLastPeriodDateSearchCriteriaDescription.Interval = value;
                RaisePropertyChanged();
                RaisePropertyChanged("TimeRangeDescription");
                IsLastNDateRange = true;
            }
        }

        /// <summary>
        /// Timepspan date from 
        /// </summary>
        public DateTime TimespanFromDate
        {
            get { return _TimespanFromDate; }
            set
            {
                // Stored span dates are always of Local kind; SpecifyKind keeps the ticks and
                // changes only the kind label.
                value = DateTime.SpecifyKind(value, DateTimeKind.Local);

                if (value.Equals(_TimespanFromDate))
                {
                    return;
                }
                _TimespanFromDate = value;
                // The cache takes the new date even if the from-side was off; setting
                // IsTimespanDateRangeWithFrom afterwards switches the side on and makes the span
                // the active criteria.
                _TempTimeSpanDateSearchCriteriaDescription.StartTime = _TimespanFromDate;
                RaisePropertyChanged();
                RaisePropertyChanged("TimespanToDate");
                IsTimespanDateRangeWithFrom = true;
            }
        }

        /// <summary>
        /// Timepspan date to 
        /// </summary>
        public DateTime TimespanToDate
        {
            get { return _TimespanToDate; }
            set
            {
                // Applies the same Local normalisation as the from-date; a new to-date switches
                // the to-side on and makes the span the active criteria.
                value = DateTime.SpecifyKind(value, DateTimeKind.Local);

                if (value.Equals(_TimespanToDate))
                {
                    return;
                }
                _TimespanToDate = value;
                _TempTimeSpanDateSearchCriteriaDescription.EndTime = _TimespanToDate;
                RaisePropertyChanged();
                RaisePropertyChanged("TimespanFromDate");
                IsTimespanDateRangeWithTo = true;
            }
        }

        /// <summary>
        /// When the view model is closed, all events are unregistered
        /// </summary>
        public override void Cleanup()
        {
            // Detaches from the service and the model, so later changes neither refresh nor reload
            // this view model.
            base.Cleanup();

            if (_MeasurementAccessService != null)
            {
                _MeasurementAccessService.Changed -= MeasurementsOnChanged;
            }
            Model.Changed -= ModelOnChanged;
        }

        private void MeasurementsOnChanged(object sender, Zenlelio.WELVIREL.Globals.ChangeRaisedEventArgs e)

        {
            // New measurements can move a range based on the last measurement, so only the text is
            // refreshed and the criteria is left untouched.
            RaisePropertyChanged("TimeRangeDescription");
        }

        /// <summary>
        /// Completes the shown span dates from a stored span. Two bounds are taken as they are, a
        /// single bound is completed to the same calendar day, and no bounds give today from
        /// 00:00:00 to 23:59:59.999.
        /// </summary>
        private void AdjustInitialDates(DateTime? fromDate, DateTime? toDate)
        {
            if (fromDate != null && toDate != null)
            {
                _TimespanFromDate = fromDate.Value;
                _TimespanToDate = toDate.Value;
            }
            else if (fromDate != null || toDate != null)
            {
                if (fromDate != null)
                {
                    _TimespanFromDate = fromDate.Value;
                    // With only a start, the to-date becomes the last millisecond of that day, e.g.
                    // 14:30 on 5 March gives 23:59:59.999 on 5 March.
                    _TimespanToDate = new DateTime(fromDate.Value.Year, fromDate.Value.Month, fromDate.Value.Day, 0, 0, 0, DateTimeKind.Local).AddDays(1).AddMilliseconds(-1);
                }
                else
                {
                    _TimespanToDate = toDate.Value;
                    // With only an end, the from-date becomes midnight of that day, e.g. 00:00,
                    // which is before the to-date.
                    _TimespanFromDate = new DateTime(toDate.Value.Year, toDate.Value.Month, toDate.Value.Day, 0, 0, 0, DateTimeKind.Local);
                }
            }
            else
            {
                DateTime minimumTimeOfDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, DateTimeKind.Local);
                DateTime maximumTimeOfDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, DateTimeKind.Local).AddDays(1).AddMilliseconds(-1);
                _TimespanFromDate = minimumTimeOfDay;
                _TimespanToDate = maximumTimeOfDay;
            }
        }

        /// <summary>
        /// Resets the span dates to today and then adopts the given criteria instance itself as the
        /// matching cache, so later edits change the model's own object; the other kind gets a
        /// fresh default cache. A null or other criteria leaves both caches fresh.
        /// </summary>
        private void Load([CanBeNull] DateSearchCriteriaDescription searchCriteriaDescription)
        {
            _TimespanFromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, DateTimeKind.Local);
            _TimespanToDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, DateTimeKind.Local).AddDays(1).AddMilliseconds(-1);

            TimeSpanDateSearchCriteriaDescription timespanDateRange = searchCriteriaDescription as TimeSpanDateSearchCriteriaDescription;
            _TempTimeSpanDateSearchCriteriaDescription = timespanDateRange ?? new TimeSpanDateSearchCriteriaDescription();
            if (timespanDateRange != null)
            {
                // Only a span criteria adjusts the shown dates; otherwise the today defaults set
                // above remain.
                AdjustInitialDates(timespanDateRange.StartTime, timespanDateRange.EndTime);
            }

            LastPeriodDateSearchCriteriaDescription lastNDateRange = searchCriteriaDescription as LastPeriodDateSearchCriteriaDescription;
            _TempLastPeriodDateSearchCriteriaDescription = lastNDateRange ?? new LastPeriodDateSearchCriteriaDescription();
        }

        private void ModelOnChanged(object sender, Zenlelio.WELVIREL.Globals.ChangeRaisedEventArgs changeRaisedEventArgs)
        {
            // Changes that this view model raises itself are skipped, so its caches are not
            // reloaded while it is editing them.
            if (changeRaisedEventArgs.RaisedBy == this)
            {
                return;
            }
            Load(Model.DateSearchCriteria);
            // An empty property name tells bindings that every property may have changed.
            RaisePropertyChanged(string.Empty);
        }
    }
}
