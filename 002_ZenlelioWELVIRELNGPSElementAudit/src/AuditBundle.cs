/*
 * Describes a named audit time range (custom, single measurement, day, calendar week or month)
 * with start and end times, and persists it as XML. The static creators compute the bounds and a
 * display name for each range kind; day, week and month bundles end one millisecond before the
 * next period starts. Equality and hashing use only the name, ignoring case and the times.
 * Serialize and Deserialize use the same four element names, so a bundle written by one can be
 * read back by the other.
 */
using System;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	public class AuditBundle : ISerializable
	{
		public AuditBundle()
		{
			StartTime = DateTime.Now;
			EndTime = DateTime.Now;
			MeasurementRange = AuditBundleMeasurementRange.Custom;
		}

		[XmlElement(nameof(Name))]
		public string Name { get; set; }
		[XmlElement(nameof(StartTime))]
		public DateTime StartTime { get; set; }
		[XmlElement(nameof(EndTime))]
		public DateTime EndTime { get; set; }
		/// <summary>
		/// Computed from EndTime and MeasurementRange on each read and not serialized, so it never
		/// goes stale after deserialization.
		/// </summary>
		[XmlIgnore]
		public DateTime AdjustedEndTime => AdjustEndTime(EndTime);
		/// <summary>
		/// The element name is the enum type's name, not the property's; Serialize and Deserialize
		/// use the same name and must stay in step with it.
		/// </summary>
		[XmlElement(nameof(AuditBundleMeasurementRange))]
		public AuditBundleMeasurementRange MeasurementRange { get; set; }

		#region Creators
		public static AuditBundle CreateCustomBundle(string name, DateTime start, DateTime end)
		{
			return new AuditBundle()
				   {
						   Name = name,
						   StartTime = start,
						   EndTime = end,
						   MeasurementRange = AuditBundleMeasurementRange.Custom
				   };
		}
		public static AuditBundle CreateSingleMeasurementBundle(string name, DateTime time)
		{
			AuditBundleMeasurementRange range = AuditBundleMeasurementRange.SingleMeasurement;
			DateTime start = time;
			DateTime end = time;

			return new AuditBundle()
				   {
						   Name = name,
						   StartTime = start,
						   EndTime = end,
						   MeasurementRange = range
				   };
		}
		public static AuditBundle CreateDayBundle(DateTime date)
		{
			AuditBundleMeasurementRange range = AuditBundleMeasurementRange.Day;
			DateTime start = date.GetFirstHourOfDay();
			// Subtracting one millisecond keeps the end inside the same day, so consecutive day
			// bundles do not overlap.
			DateTime end = date.GetFirstHourOfNextDay().AddMilliseconds(-1);
			// The name is the start date in the current culture's short date pattern, so it varies
			// by culture.
			string name = start.ToString("d");

			return new AuditBundle
				   {
						   Name = name,
						   StartTime = start,
						   EndTime = end,
						   MeasurementRange = range
				   };
		}
		public static AuditBundle CreateCalenderWeekBundle(DateTime date)
		{
			int year;
			int kw = date.GetWeekOfYear(out year);

			AuditBundleMeasurementRange range = AuditBundleMeasurementRange.CalendarWeek;
			DateTime start = date.GetFirstDayOfWeek();
			DateTime end = date.GetFirstDayOfNextWeek().AddMilliseconds(-1);
			// The name has two lines: the localized KW text with the week number, then the year
			// from GetWeekOfYear's out parameter.
			string name = $"{ResourceHelper.Get<AuditResources>(nameof(AuditResources.KW))} {kw.ToString()}{Environment.NewLine}{year.ToString()}";

			return new AuditBundle
				   {
						   Name = name,
						   StartTime = start,
						   EndTime = end,
						   MeasurementRange = range
				   };
		}
		public static AuditBundle CreateMonthBundle(DateTime date)
		{
			AuditBundleMeasurementRange range = AuditBundleMeasurementRange.Month;
			DateTime start = date.GetFirstDayOfMonth();
			DateTime end = date.GetFirstDayOfNextMonth().AddMilliseconds(-1);
			// The name is the current culture's abbreviated month name followed by a two-digit
			// year.
			string name = start.ToString("MMM yy");

			return new AuditBundle
				   {
						   Name = name,
						   StartTime = start,
						   EndTime = end,
						   MeasurementRange = range
				   };
		}
		#endregion

		/// <summary>
		/// Applies only to Day bundles whose end falls exactly on hour, minute and second zero;
		/// milliseconds are not checked. A CreateDayBundle end of 23:59:59.999 passes through
		/// unchanged, while an end at 00:00:00 is replaced by GetEndOfDay.
		/// </summary>
		private DateTime AdjustEndTime(DateTime time)
		{
			if (MeasurementRange == AuditBundleMeasurementRange.Day && time.Hour == 0 && time.Minute == 0 && time.Second == 0)
			{
				time = time.GetEndOfDay();
			}
			return time;
		}

		#region Overrides
		public override string ToString()
		{
			return Name ?? "";
		}

		/// <summary>
		/// Two bundles with the same name in different letter case, or both with a null name, are
		/// equal even if their times differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			AuditBundle bundle = obj as AuditBundle;
			return bundle != null && String.Equals(Name, bundle.Name, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			if (Name != null)
			{
				// Lower-casing matches the case-insensitive Equals, so names differing only by
				// case give the same hash.
				return Name.ToLower().GetHashCode();
			}

			return 0;
		}
		#endregion

		#region ISerializable members
		/// <summary>
		/// Serializes this bundle.
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			node.WriteStringElement(nameof(Name), Name);
			node.WriteDateTimeElement(nameof(StartTime), StartTime);
			node.WriteDateTimeElement(nameof(EndTime), EndTime);
			node.WriteEnumElement(nameof(AuditBundleMeasurementRange), MeasurementRange);
		}
		/// <summary>
		/// Deserializes and sets the properties of this bundle according to the passed xml node.
		/// </summary>
		public bool Deserialize(IReadableNode node)
		{
			// Matches one element by name; an unknown name returns false and leaves the bundle
			// unchanged.
			switch (node.Name)
			{
				case nameof(Name):
					Name = node.ReadStringElement();
					break;

				case nameof(StartTime):
					StartTime = node.ReadDateTimeElement();
					break;

				case nameof(EndTime):
					EndTime = node.ReadDateTimeElement();
					break;

				case nameof(AuditBundleMeasurementRange):
					MeasurementRange = node.ReadEnumElement<AuditBundleMeasurementRange>();
					break;

				default:
					return false;
			}

			return true;
		}
		#endregion
	}
}
