using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Element.Table
{
	/// <summary>
	/// The entries a table lists, either as one plain list or in groups that each get a group row.
	/// </summary>
	public class TableData
	{
		public TableData(IEnumerable<TableDataEntry> entries)
		{
			if (entries == null)
				throw new ArgumentNullException(nameof(entries));

			Entries = entries.ToArray();
			Groups = null;
		}

		public TableData(IEnumerable<IGrouping<object, TableDataEntry>> groups)
		{
			if (groups == null)
				throw new ArgumentNullException(nameof(groups));

			Groups = groups.Select(g => new TableDataGroup(g.Key, g.ToArray())).ToArray();
			Entries = Groups.SelectMany(g => g.Entries).ToArray();
		}

		/// <summary>
		/// All entries, group by group.
		/// </summary>
		public IReadOnlyList<TableDataEntry> Entries { get; }

		/// <summary>
		/// The groups, or null when the data is not grouped.
		/// </summary>
		public IReadOnlyList<TableDataGroup> Groups { get; }

		public bool IsGrouped => Groups != null;
	}

	public sealed class TableDataGroup
	{
		public TableDataGroup(object key, IReadOnlyList<TableDataEntry> entries)
		{
			Key = key;
			Entries = entries ?? throw new ArgumentNullException(nameof(entries));
		}

		public object Key { get; }

		public IReadOnlyList<TableDataEntry> Entries { get; }
	}
}
