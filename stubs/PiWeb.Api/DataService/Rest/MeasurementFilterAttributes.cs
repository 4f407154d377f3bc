// Stand-in for the data-service client library: the filters of measurement queries.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public abstract class AbstractMeasurementFilterAttributes
	{
		/// <summary>Returns measured or aggregated measurements; the empty selection counts as measured only.</summary>
		public AggregationMeasurementSelection AggregationMeasurements { get; set; }

		/// <summary>Also returns the measurements of the parts below the queried part.</summary>
		public bool Deep { get; set; }

		public DateTime? FromModificationDate { get; set; }

		public DateTime? ToModificationDate { get; set; }

		/// <summary>The most measurements returned; negative means no limit.</summary>
		public int LimitResult { get; set; } = -1;

		public Guid[] MeasurementUuids { get; set; }

		public Guid[] PartUuids { get; set; }

		/// <summary>The sort order; without one, measurements come newest first (attribute 4).</summary>
		public Order[] OrderBy { get; set; }

		public GenericSearchCondition SearchCondition { get; set; }

		/// <summary>With several parts: the measurement attributes that identify measurements of different parts that belong together.</summary>
		public ushort[] MergeAttributes { get; set; }

		public MeasurementMergeCondition MergeCondition { get; set; }

		/// <summary>With merging: the part whose measurements are returned; all parts if null.</summary>
		public Guid? MergeMasterPart { get; set; }

		/// <summary>True if the filter restricts nothing, so a query would return all measurements of the database.</summary>
		public bool IsUnrestricted => ( PartUuids == null || PartUuids.Length == 0 ) && ( MeasurementUuids == null || MeasurementUuids.Length == 0 )
			&& SearchCondition == null && LimitResult < 0 && !FromModificationDate.HasValue && !ToModificationDate.HasValue;

		protected T CloneInto<T>( T clone ) where T : AbstractMeasurementFilterAttributes
		{
			clone.AggregationMeasurements = AggregationMeasurements;
			clone.Deep = Deep;
			clone.FromModificationDate = FromModificationDate;
			clone.ToModificationDate = ToModificationDate;
			clone.LimitResult = LimitResult;
			clone.MeasurementUuids = MeasurementUuids;
			clone.PartUuids = PartUuids;
			clone.OrderBy = OrderBy;
			clone.SearchCondition = SearchCondition;
			clone.MergeAttributes = MergeAttributes;
			clone.MergeCondition = MergeCondition;
			clone.MergeMasterPart = MergeMasterPart;
			return clone;
		}
	}

	/// <summary>Whether queries also count the statuses of each measurement's values.</summary>
	public enum MeasurementStatistics
	{
		Simple,
		Detailed
	}

	public class MeasurementFilterAttributes : AbstractMeasurementFilterAttributes
	{
		public AttributeSelector RequestedMeasurementAttributes { get; set; }

		/// <summary>With <see cref="MeasurementStatistics.Detailed"/>, the returned measurements carry <see cref="SimpleMeasurement.Status"/>.</summary>
		public MeasurementStatistics Statistics { get; set; }

		public MeasurementFilterAttributes Clone()
		{
			var clone = CloneInto( new MeasurementFilterAttributes() );
			clone.RequestedMeasurementAttributes = RequestedMeasurementAttributes;
			clone.Statistics = Statistics;
			return clone;
		}
	}

	public class MeasurementValueFilterAttributes : MeasurementFilterAttributes
	{
		/// <summary>Only the values of these characteristics are returned; all if null.</summary>
		public Guid[] CharacteristicsUuidList { get; set; }

		public AttributeSelector RequestedValueAttributes { get; set; }
	}

	public class DistinctMeasurementFilterAttributes : AbstractMeasurementFilterAttributes
	{ }
}
