using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// Represents a row of values in a <see cref="TooltipTable"/> instance.
	/// </summary>
	public sealed class TooltipTableRow : Dictionary<string, ITooltipValue>
	{
		/// <summary>
		/// Constructor for <see cref="TooltipTableRow"/>.
		/// </summary>
		/// <param name="key">Key of the <see cref="TooltipTableRow"/> combining multiple <see cref="ITooltipValue"/>s for a cell with an equivalent <see cref="TooltipTableColumn"/> key.</param>
		/// <param name="header">Determines the <see cref="Header"/> of the row. Empty values remove table cells.</param>
		public TooltipTableRow(string key, string header = "")
		{
			Key = key;
			// A null header becomes an empty string, as for columns.
			Header = header ?? "";
		}

		/// <summary>
		/// Key of the <see cref="TooltipTableRow"/> combining multiple <see cref="ITooltipValue"/>s for a cell with an equivalent <see cref="TooltipTableColumn"/> key.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// Determines the <see cref="Header"/> of the row. Empty values remove table cells.
		/// </summary>
		public string Header { get; }

		/// <summary>
		/// Single value access service for the <see cref="Dictionary{TKey,TValue}"/>.<br />
		/// In case that there is no <paramref name="key"/> a null element will be returned.
		/// </summary>
		/// <param name="key">Key of the value.</param>
		/// <returns><see cref="ITooltipValue"/> element if a value is maintained in the collection, else <c>null</c>.</returns>
		public new ITooltipValue this[string key]
		{
			// Unlike Dictionary's indexer, reading a missing column key returns null instead of
			// throwing KeyNotFoundException.
			get => ContainsKey(key) ? base[key] : null;
			set => base[key] = value;
		}

		/// <inheritdoc />
		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			return "Row: " + Key;
		}

		/// <summary>
		/// Determines whether the row holds no displayable value.
		/// </summary>
		/// <remarks>
		/// Values which are <c>null</c> are considered empty.
		/// </remarks>
		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
		public bool IsEmpty => !Values.Any() || Values.All(value => value == null || value.IsEmpty);
	}
}
