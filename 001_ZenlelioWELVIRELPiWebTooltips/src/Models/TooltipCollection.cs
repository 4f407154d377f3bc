using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <summary>
	/// Hosts a collection of <see cref="ITooltipEntry"/> instances representing a tooltip using a flat character string.
	/// </summary>
	/// <remarks>
	/// Each <see cref="string"/> value of <see cref="ITooltipEntry"/> instances contained within a <see cref="ICollection{T}"/> will be displayed on it's own <see cref="System.Environment.NewLine"/>.
	/// </remarks>
	public class TooltipCollection : List<ITooltipEntry>
	{
		/// <summary>
		/// Key of the fallback line.
		/// </summary>
		public const string FallbackLine = "FALLBACKLINE";

		/// <summary>
		/// Constructor for <see cref="TooltipCollection"/>.
		/// </summary>
		/// <param name="entries">The <see cref="ITooltipEntry"/> instances contained within the <see cref="TooltipCollection"/>.</param>
		public TooltipCollection(params ITooltipEntry[] entries) : this(entries.ToList())
		{
		}

		/// <summary>
		/// Constructor for <see cref="TooltipCollection"/>.
		/// </summary>
		/// <param name="entries">The <see cref="ITooltipEntry"/> instances contained within the <see cref="TooltipCollection"/>.</param>
		public TooltipCollection(IEnumerable<ITooltipEntry> entries) : base(entries)
		{
		}

		/// <summary>
		/// Shortcut for an empty <see cref="TooltipCollection"/> instance.
		/// </summary>
		public static readonly TooltipCollection Empty = new TooltipCollection();
	}
}
