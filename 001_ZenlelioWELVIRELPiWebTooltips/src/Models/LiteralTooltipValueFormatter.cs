/*
 * Formats a literal value by returning its string unchanged.
 */
namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	/// <inheritdoc cref="ITooltipValueFormatter{T}" />
	public class LiteralTooltipValueFormatter : ITooltipValueFormatter<LiteralTooltipValue>
	{
		/// <inheritdoc />
		public string FormatValue(LiteralTooltipValue value)
		{
			if (value.IsEmpty)
			{
				// A null Value also counts as empty, so it yields string.Empty.
				return string.Empty;
			}
			return value.Value;
		}
	}
}
