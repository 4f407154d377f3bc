using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;

namespace Zenlelio.WELVIREL.NGPS.Element.Table
{
	/// <summary>
	/// One entry of a table: the inspection plan entities and measurements one data row shows.
	/// </summary>
	public class TableDataEntry
	{
		public TableDataEntry(IEnumerable<DataName> dataNames, string name, IEnumerable<Guid> measurementUuids)
		{
			DataNames = dataNames?.ToArray();
			Name = name;
			MeasurementUuids = new MeasurementUuidCollection(measurementUuids ?? Enumerable.Empty<Guid>());
		}

		/// <summary>
		/// The entities of the entry, or null for an entry that is known by its name only.
		/// </summary>
		public DataName[] DataNames { get; }

		/// <summary>
		/// The first entity of the entry, or an empty name.
		/// </summary>
		public DataName DataName => DataNames != null && DataNames.Length > 0 ? DataNames[0] : DataName.Empty;

		public string Name { get; }

		public MeasurementUuidCollection MeasurementUuids { get; }

		public override string ToString()
		{
			return Name ?? string.Join(", ", DataNames ?? new DataName[0]);
		}
	}

	/// <summary>
	/// The measurements of a table entry; its text lists the uuids, so entries with the same
	/// measurements have the same text.
	/// </summary>
	public sealed class MeasurementUuidCollection : ReadOnlyCollection<Guid>
	{
		public MeasurementUuidCollection(IEnumerable<Guid> uuids) : base(uuids.ToList())
		{
		}

		public override string ToString()
		{
			return string.Join(",", this);
		}
	}
}
