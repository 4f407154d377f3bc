using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// <see cref="ITooltipEntry"/> representing a data value as a <see cref="TooltipLine"/> in a hierarchic structure. <br />
	/// Layout: <br />
	/// <code>
	/// Label: Content1[ Separator Content2]
	/// </code>
	/// </summary>
	public class TooltipLine : ITooltipEntry
	{
		/// <summary>
		/// Constructor for <see cref="TooltipLine"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="values">Represents the <see cref="Content"/> of the <see cref="TooltipLine"/>.</param>
		public TooltipLine(string key, params ITooltipValue[] values) : this(key, null, values)
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipLine"/> with <see cref="Label"/> specified.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="label">The <see cref="Label"/> of the <see cref="TooltipLine"/>.</param>
		/// <param name="values">Represents the <see cref="Content"/> of the <see cref="TooltipLine"/>.</param>
		public TooltipLine(string key, string label, params ITooltipValue[] values) : this(key, label, values.ToList())
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipLine"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="values">The contained <see cref="ITooltipValue"/> instances that define the <see cref="Content"/> of the <see cref="TooltipLine"/>.</param>
		public TooltipLine(string key, IEnumerable<ITooltipValue> values) : this(key, (ITooltipValue)null, values)
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipLine"/> with <see cref="Label"/> specified.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="label">The <see cref="Label"/> of the <see cref="TooltipLine"/>.</param>
		/// <param name="values">The contained <see cref="ITooltipValue"/> instances that define the <see cref="Content"/> of the <see cref="TooltipLine"/>.</param>
		public TooltipLine(string key, string label, IEnumerable<ITooltipValue> values) : this(key, new LiteralTooltipValue(label), values)
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipLine"/> with <see cref="ITooltipValue"/> specified as <see cref="Label"/>.
		/// </summary>
		/// <param name="key">Represents the key of a <see cref="ITooltipEntry"/>, defines the collection key of the <see cref="ITooltipEntry"/> within an hierarchy.</param>
		/// <param name="label">The <see cref="Label"/> of the <see cref="TooltipLine"/>.</param>
		/// <param name="content">The contained <see cref="ITooltipValue"/> instances that define the <see cref="Content"/> of the <see cref="TooltipLine"/>.</param>
		public TooltipLine(string key, ITooltipValue label, IEnumerable<ITooltipValue> content)
		{
			// The separator starts null. The layout decides how values are joined when none is
			// set.
			Key = key ?? throw new ArgumentNullException(nameof(key));
			Label = label;
			Separator = null;
			IsCollapsible = true;
			// The values are copied into a new list. A null sequence gives a line with no content,
			// which then counts as empty.
			_Content = content?.ToList() ?? new List<ITooltipValue>();

			// Null values are rejected, because IsEmpty calls IsEmpty on each value.
			if (Content.Any(value => value == null))
			{
				throw new ArgumentException("The list contains invalid elements.");
			}
		}

		private readonly List<ITooltipValue> _Content = new List<ITooltipValue>();

		/// <summary>
		/// The <see cref="Label"/> of the <see cref="TooltipLine"/> instance.
		/// This acts as a kind of alternative text for the <see cref="TooltipLine"/>.
		/// </summary>
		/// <remarks>
		/// For example if the <see cref="TooltipLine"/> contains a measurement deviation, an appropriate <see cref="Label"/> would be 'Deviation'.
		/// Because the <see cref="Content"/> of the <see cref="ITooltipEntry"/> provide kind of a culture independent context for the user,
		/// the <see cref="Label"/>s appear to be less important than the <see cref="Content"/> provided.
		/// This is why <see cref="Label"/>s are localized within the Zenlelio.WELVIREL.PiWeb.Tooltips.dll, please request a translation for your language at the deployment of a <see cref="ITooltipEntry"/> instance if you deem it necessary.
		/// </remarks>
		public ITooltipValue Label { get; set; }

		/// <summary>
		/// Determines the <see cref="string"/> used between the <see cref="Content"/> of the <see cref="TooltipLine"/> instance.<br />
		/// Layout: <code>Content1 Separator Content2</code>
		/// </summary>
		public string Separator { get; set; }

		/// <summary>
		/// Read-Only access to all contained <see cref="ITooltipValue"/> instances.
		/// </summary>
		public IReadOnlyList<ITooltipValue> Content => _Content;

		/// <summary>
		/// The amount of <see cref="Content"/> displayed.
		/// </summary>
		public int MaxDisplayEntries { get; set; }

		/// <summary>
		/// Determines whether the <see cref="ITooltipEntry"/> is valid for visualization.
		/// </summary>
		/// <returns><c>true</c> when <see cref="Label"/> is not <c>null</c> and its <see cref="IsEmpty"/> is <c>false</c>, <c>false</c> otherwise.</returns>
		public bool HasLabel() => Label != null && !Label.IsEmpty;

		/// <summary>
		/// Adds the specified <paramref name="value"/> instance to <see cref="Content"/>.
		/// </summary>
		/// <param name="value">The <see cref="ITooltipValue"/> to add to <see cref="Content"/>.</param>
		public void Add(ITooltipValue value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}
			// Add keeps the constructor's no-null invariant.
			_Content.Add(value);
		}

		/// <inheritdoc />
		public string Key { get; }

		/// <inheritdoc />
		public bool IsEmpty => !Content.Any() || Content.All(x => x.IsEmpty);

		/// <inheritdoc />
		public bool IsCollapsible { get; set; }
	}
}
