using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// <see cref="TooltipLine"/> instance grouping multiple <see cref="TooltipLine"/> instances.<br />
	/// Layout: <br />
	/// <code>
	/// Label: <br />
	/// LineLabel: LineValue[ LineSeparator LineValue]<br />
	/// LineLabel: LineValue[ LineSeparator LineValue]<br />
	/// ..etc..
	/// </code>
	/// </summary>
	public class TooltipGroup : ITooltipEntry
	{
		/// <summary>
		/// Constructor for <see cref="TooltipGroup"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="children">The contained <see cref="TooltipLine"/> instances.</param>
		public TooltipGroup(string key, params TooltipLine[] children) : this(key, null, children)
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipGroup"/> with <see cref="Label"/> specified.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="label">The <see cref="Label"/> of the <see cref="TooltipGroup"/>.</param>
		/// <param name="children">The contained <see cref="TooltipLine"/> instances.</param>
		public TooltipGroup(string key, string label, params TooltipLine[] children) : this(key, label, children.ToList())
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipGroup"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="children">The contained <see cref="TooltipLine"/> instances.</param>
		public TooltipGroup(string key, IEnumerable<TooltipLine> children) : this(key, (ITooltipValue)null, children)
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipGroup"/> with <see cref="Label"/> specified.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="label">The <see cref="Label"/> of the <see cref="TooltipGroup"/>.</param>
		/// <param name="children">The contained <see cref="TooltipLine"/> instances.</param>
		public TooltipGroup(string key, string label, IEnumerable<TooltipLine> children) : this(key, new LiteralTooltipValue(label), children)
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipGroup"/> with <see cref="ITooltipValue"/> specified as <see cref="Label"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="label">The <see cref="Label"/> of the <see cref="TooltipGroup"/>.</param>
		/// <param name="children">The contained <see cref="TooltipLine"/> instances.</param>
		public TooltipGroup(string key, ITooltipValue label, IEnumerable<TooltipLine> children)
		{
			// Only the key is required. A null label is allowed, and HasLabel treats it as absent.
			Key = key ?? throw new ArgumentNullException(nameof(key));
			Label = label;
			IsCollapsible = true;
			// The children are copied into a new list, so later changes to the caller's sequence
			// do not affect the group. A null sequence gives an empty group.
			_Children = children?.ToList() ?? new List<TooltipLine>();

			// Null children are rejected up front, because IsEmpty and the view models read every
			// child without null checks.
			if (Children.Any(value => value == null))
			{
				throw new ArgumentException("The list contains invalid elements.");
			}
		}

		/// <summary>
		/// The field initializer is always replaced in the constructor.
		/// </summary>
		private readonly List<TooltipLine> _Children = new List<TooltipLine>();

		/// <summary>
		/// The <see cref="Label"/> of the <see cref="TooltipGroup"/>.
		/// This acts as a kind of alternative text for the <see cref="TooltipGroup"/>.
		/// </summary>
		/// <remarks>
		/// For example if a <see cref="TooltipGroup"/> contains multiple <see cref="TooltipLine"/>s that should be grouped,
		/// an appropriate <see cref="Label"/> would be 'Min/Max'.
		/// Because the content of the <see cref="ITooltipEntry"/> provide kind of a culture independent context for the user,
		/// the <see cref="Label"/>s appear to be less important than the <see cref="Content"/> provided.
		/// This is why <see cref="Label"/>s are localized within the Zenlelio.WELVIREL.PiWeb.Tooltips.dll, please request a translation for your language at the deployment of a <see cref="ITooltipEntry"/> instance if you deem it necessary.
		/// </remarks>
		public ITooltipValue Label { get; set; }

		/// <summary>
		/// Read-Only access to all contained <see cref="TooltipLine"/> instances.
		/// </summary>
		public IReadOnlyList<TooltipLine> Children => _Children;

		/// <summary>
		/// The amount of <see cref="Children"/> displayed.
		/// </summary>
		public int MaxDisplayEntries { get; set; }

		/// <summary>
		/// Determines whether the <see cref="ITooltipEntry"/> is valid for visualization.
		/// </summary>
		/// <returns><c>true</c> when <see cref="Label"/> is not <c>null</c> and its <see cref="IsEmpty"/> is <c>false</c>, <c>false</c> otherwise.</returns>
		public bool HasLabel() => Label != null && !Label.IsEmpty;

		/// <summary>
		/// Adds the specified <paramref name="line"/> instance to <see cref="Children"/>.
		/// </summary>
		/// <param name="line">The <see cref="TooltipLine"/> to add to <see cref="Children"/>.</param>
		public void Add(TooltipLine line)
		{
			// Add keeps the same no-null invariant that the constructor enforces.
			if (line == null)
			{
				throw new ArgumentNullException(nameof(line));
			}
			_Children.Add(line);
		}

		/// <inheritdoc />
		public string Key { get; }

		/// <inheritdoc />
		public bool IsEmpty
		{
			// A group with no children, or only empty lines, counts as empty whatever its label
			// holds.
			get { return !Children.Any() || Children.All(x => x.IsEmpty); }
		}

		/// <inheritdoc />
		public bool IsCollapsible { get; set; }
	}
}
