/*
 * Describes a relative date window of the last N minutes, hours, days, weeks or months and turns
 * it into a pair of conditions on the measurement time attribute. The constructor, Clear or
 * Deserialize fill the properties. For the TimeSpanValue element,
 * AssignPropertiesFromLastNDateInterval fills them. GetConditions reads these properties, together
 * with an optional last-measurement time, to compute a start and an end boundary. Serialize writes
 * four elements, while Deserialize also accepts the element names LastN, ExcludeCurrent,
 * TimeSpanValue, Months and ExcludeCurrentMonth.
 */
using System;
using System.Text;
using System.Xml;

using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	public class LastPeriodDateSearchCriteriaDescription : DateSearchCriteriaDescription, IRequestLastMeasurementSearchCriteria
	{
		/// <summary>
		/// The defaults describe one full week before the current one. Clear restores the same
		/// values.
		/// </summary>
		public LastPeriodDateSearchCriteriaDescription()
		{
			Interval = LastNDateIntervalType.Weeks;
			LastNValue = 1;
			ExcludeCurrentInterval = true;
		}

		public bool ExcludeCurrentInterval { get; set; }

		/// <summary>
		/// Resets the criteria to those of a new instance.
		/// </summary>
		public void Clear()
		{
			Interval = LastNDateIntervalType.Weeks;
			LastNValue = 1;
			ExcludeCurrentInterval = true;
			// The constructor leaves BasedOnLastMeasurement at false, so this line makes Clear
			// match a new instance.
			BasedOnLastMeasurement = false;
		}

		public bool BasedOnLastMeasurement { get; set; }

		public LastNDateIntervalType Interval { get; set; }

		public int LastNValue { get; set; }

		/// <summary>
		/// True exactly when GetConditions uses its lastMeasurementTime argument.
		/// </summary>
		public bool NeedLastMeasurementTime => BasedOnLastMeasurement;

		/// <summary>
		/// The literal "Interval" equals nameof(Interval), so Deserialize matches the element it
		/// writes.
		/// </summary>
		public override void Serialize(IWritableNode node)
		{
			node.WriteEnumElement("Interval", Interval);
			node.WriteIntegerElement(nameof(LastNValue), LastNValue);
			node.WriteBooleanElement(nameof(ExcludeCurrentInterval), ExcludeCurrentInterval);
			node.WriteBooleanElement(nameof(BasedOnLastMeasurement), BasedOnLastMeasurement);
		}

		/// <summary>
		/// Handles one child element per call. Returns true when the element name is recognized and
		/// false for any other name.
		/// </summary>
		public override bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case nameof(Interval):
					Interval = node.ReadEnumElement<LastNDateIntervalType>();
					break;

				case nameof(LastNValue):
					LastNValue = node.ReadIntegerElement();
					break;

				case nameof(ExcludeCurrentInterval):
					ExcludeCurrentInterval = node.ReadBooleanElement();
					break;

				case nameof(BasedOnLastMeasurement):
					BasedOnLastMeasurement = node.ReadBooleanElement();
					break;

				// These elements are accepted, but their content is not read, so they leave the
				// properties unchanged.
				case "LastN":
					return true; // Version_6_0_2: The definition of the LastPeriodDateSearchCriteriaDescription was extended.
				case "ExcludeCurrent":
					return true; // Version_6_0_2: The definition of the LastPeriodDateSearchCriteriaDescription was extended.
				case "TimeSpanValue":
					// The element holds an XML duration. Its length in hours becomes the Value of
					// a LastNDateInterval, and the mapping below reads the resulting object.
					var lastNInterval = new LastNDateInterval { Value = XmlConvert.ToTimeSpan(node.ReadStringElement()).TotalHours };
					AssignPropertiesFromLastNDateInterval(lastNInterval);
					return true;

				case "Months":
					// Version_6_0_x: Started uses the "Interval" element for the time span selection and so the element "Months" will not be used anymore.
					Interval = LastNDateIntervalType.Months;
					LastNValue = node.ReadIntegerElement();
					break;

				case "ExcludeCurrentMonth":
					// Version_6_0_x: Started uses the "ExcludeCurrentInterval" element for the flag and so the element "ExcludeCurrentMonth" will not be used anymore.
					ExcludeCurrentInterval = node.ReadBooleanElement();
					break;

				default:
					return false;
			}

			return true;
		}

		/// <summary>
		/// When LastN is set, the count and unit are copied directly, and the current interval is
		/// excluded only for weeks. Otherwise each named interval becomes an equivalent count:
		/// Yesterday gives 1 day excluding today, and ThisMonth gives 1 month including the current
		/// one. An interval not listed leaves the properties as they were.
		/// </summary>
		private void AssignPropertiesFromLastNDateInterval(LastNDateInterval value)
		{
			if (value.LastN.HasValue)
			{
				LastNValue = value.LastN.Value;
				Interval = value.LastNInterval;
				ExcludeCurrentInterval = Interval == LastNDateIntervalType.Weeks;
				return;
			}

			switch (value.Interval)
			{
				case DateIntervalType.Today:
					Interval = LastNDateIntervalType.Days;
					LastNValue = 1;
					ExcludeCurrentInterval = false;
					break;

				case DateIntervalType.Yesterday:
					Interval = LastNDateIntervalType.Days;
					LastNValue = 1;
					ExcludeCurrentInterval = true;
					break;

				case DateIntervalType.TheDayBeforeYesterday:
					Interval = LastNDateIntervalType.Days;
					LastNValue = 2;
					ExcludeCurrentInterval = true;
					break;

				case DateIntervalType.ThisWeek:
					Interval = LastNDateIntervalType.Weeks;
					LastNValue = 1;
					ExcludeCurrentInterval = false;
					break;

				case DateIntervalType.LastWeek:
					Interval = LastNDateIntervalType.Weeks;
					LastNValue = 1;
					ExcludeCurrentInterval = true;
					break;

				case DateIntervalType.ThisMonth:
					Interval = LastNDateIntervalType.Months;
					LastNValue = 1;
					ExcludeCurrentInterval = false;
					break;

				case DateIntervalType.LastMonth:
					Interval = LastNDateIntervalType.Months;
					LastNValue = 1;
					ExcludeCurrentInterval = true;
					break;
			}
		}

		/// <summary>
		/// Anchors the window at the current local time. When BasedOnLastMeasurement is set and a
		/// time is given, it uses the last-measurement time converted to local time instead.
		/// </summary>
		public override GenericSearchAttributeCondition[] GetConditions(DateTime? lastMeasurementTime)
		{
			var start = new GenericSearchAttributeCondition();
			var end = new GenericSearchAttributeCondition();

			DateTime current;

			if (!BasedOnLastMeasurement)
			{
				current = System.DateTime.Now;
			}
			else if (lastMeasurementTime == null)
			{
				current = System.DateTime.Now;
			}
			else
			{
				current = lastMeasurementTime.GetValueOrDefault().ToLocalTime();
			}

			// Counting back from now honours ExcludeCurrentInterval. When anchored at a
			// measurement, exclusion starts off and is restored below only if the measurement lies
			// in the same interval as now.
			var excludeCurrent = ExcludeCurrentInterval && !BasedOnLastMeasurement;

			if (BasedOnLastMeasurement)
			{
				// Converts Interval to DateTimeRangeType by member name, so both enums need a
				// member of that name, otherwise Enum.Parse throws.
				var measurementDateInterval = new DateTimeRange((DateTimeRange.DateTimeRangeType)Enum.Parse(typeof(DateTimeRange.DateTimeRangeType), Enum.GetName(typeof(LastNDateIntervalType), Interval)!));
				var measurementInterval = measurementDateInterval.GetCategory(current);
				bool isIntervalEqualToNow = Equals(measurementInterval, measurementDateInterval.GetCategory(System.DateTime.Now));
				if (isIntervalEqualToNow)
				{
					excludeCurrent = ExcludeCurrentInterval;
				}
			}

			DateTime startTime;
			DateTime endTime;
			// Each branch truncates the anchor to the unit boundary and steps back N units, or N-1
			// when the current unit is kept. It then adds N units for the end. For Days with N =
			// 1, excluding gives yesterday 00:00 to today 00:00, and including gives today 00:00
			// to tomorrow 00:00.
			switch (Interval)
			{
				case LastNDateIntervalType.Months:
					// With N = 3 in month M and the current month excluded, the window runs from
					// the first of M-3 to the first of M. With it included, the window runs from
					// the first of M-2 to the first of M+1.
					startTime = current.GetFirstDayOfMonth().AddMonths(excludeCurrent ? -LastNValue : -LastNValue + 1);
					endTime = startTime.AddMonths(LastNValue);
					break;

				case LastNDateIntervalType.Weeks:
					// Weeks are counted with the current culture's calendar. The result is then
					// marked Local and passed through GetFirstDayOfWeek.
					startTime = System.DateTime.SpecifyKind(System.Globalization.CultureInfo.CurrentCulture.Calendar.AddWeeks(current, excludeCurrent ? -LastNValue : -LastNValue + 1), DateTimeKind.Local).GetFirstDayOfWeek();
					endTime = System.DateTime.SpecifyKind(System.Globalization.CultureInfo.CurrentCulture.Calendar.AddWeeks(startTime, LastNValue), DateTimeKind.Local);
					break;

				case LastNDateIntervalType.Days:
					{
						var currentKindDependentOnSandardValue = new DateTime(current.Year, current.Month, current.Day, 0, 0, 0, DateTimeKind.Local);
						startTime = currentKindDependentOnSandardValue.AddDays(excludeCurrent ? -LastNValue : -LastNValue + 1);
						endTime = startTime.AddDays(LastNValue);
					}

					break;

				case LastNDateIntervalType.Hours:
					{
						var currentKindDependentOnSandardValue = new DateTime(current.Year, current.Month, current.Day, current.Hour, 0, 0, DateTimeKind.Local);
						startTime = currentKindDependentOnSandardValue.AddHours(excludeCurrent ? -LastNValue : -LastNValue + 1);
						endTime = startTime.AddHours(LastNValue);
					}

					break;

				case LastNDateIntervalType.Minutes:
					{
						var currentKindDependentOnSandardValue = new DateTime(current.Year, current.Month, current.Day, current.Hour, current.Minute, 0, DateTimeKind.Local);
						startTime = currentKindDependentOnSandardValue.AddMinutes(excludeCurrent ? -LastNValue : -LastNValue + 1);
						endTime = startTime.AddMinutes(LastNValue);
					}

					break;

				// Any other Interval value uses the same calculation as Weeks.
				default:
				{
					startTime = System.DateTime.SpecifyKind(System.Globalization.CultureInfo.CurrentCulture.Calendar.AddWeeks(current, excludeCurrent ? -LastNValue : -LastNValue + 1), DateTimeKind.Local).GetFirstDayOfWeek();
					endTime = System.DateTime.SpecifyKind(System.Globalization.CultureInfo.CurrentCulture.Calendar.AddWeeks(startTime, LastNValue), DateTimeKind.Local);
					break;
				}
			}

			// RoundtripKind keeps the Local kind set above, so the strings carry the local offset.
			start.Value = XmlConvert.ToString(startTime, XmlDateTimeSerializationMode.RoundtripKind);
			end.Value = XmlConvert.ToString(endTime, XmlDateTimeSerializationMode.RoundtripKind);

			end.Operation = DataService.Rest.Operation.sme;
			// The start boundary uses lme and the end boundary uses sme, both on the measurement
			// time attribute.
			start.Operation = DataService.Rest.Operation.lme;
			start.Attribute = end.Attribute = PiWeb.Api.Common.Data.WellKnownKeys.Measurement.Time;

			return new[] { start, end };
		}

		/// <summary>
		/// Shows the stored ExcludeCurrentInterval flag. GetConditions may apply a different value
		/// when BasedOnLastMeasurement is set.
		/// </summary>
		public override string ToString()
		{
			var stringBuilder = new StringBuilder();

			switch (Interval)
			{
				case LastNDateIntervalType.Months:
					stringBuilder.Append(ResourceHelper.Format<LastNDateInterval>("months", LastNValue));
					if (ExcludeCurrentInterval)
					{
						stringBuilder.Append(", ").Append(ResourceHelper.Get<LastNDateInterval>("ExcludeCurrentMonth"));
					}

					break;

				case LastNDateIntervalType.Weeks:
					stringBuilder.Append(ResourceHelper.Format<LastNDateInterval>("weeks", LastNValue));
					if (ExcludeCurrentInterval)
					{
						stringBuilder.Append(", ").Append(ResourceHelper.Get<LastNDateInterval>("ExcludeCurrentWeek"));
					}

					break;

				case LastNDateIntervalType.Minutes:
					stringBuilder.Append(ResourceHelper.Format<LastNDateInterval>("minutes", LastNValue));
					if (ExcludeCurrentInterval)
					{
						stringBuilder.Append(", ").Append(ResourceHelper.Get<LastNDateInterval>("ExcludeCurrentMinute"));
					}

					break;

				case LastNDateIntervalType.Hours:
					stringBuilder.Append(ResourceHelper.Format<LastNDateInterval>("hours", LastNValue));
					if (ExcludeCurrentInterval)
					{
						stringBuilder.Append(", ").Append(ResourceHelper.Get<LastNDateInterval>("ExcludeCurrentHour"));
					}

					break;

				case LastNDateIntervalType.Days:
					stringBuilder.Append(ResourceHelper.Format<LastNDateInterval>("days", LastNValue));
					if (ExcludeCurrentInterval)
					{
						stringBuilder.Append(", ").Append(ResourceHelper.Get<LastNDateInterval>("ExcludeCurrentDay"));
					}

					break;
			}

			if (BasedOnLastMeasurement)
			{
				stringBuilder.Append(", ").Append(ResourceHelper.Get<LastPeriodDateSearchCriteriaDescription>("BasedOnLastMeasurement"));
			}

			return stringBuilder.ToString();
		}
	}
}
