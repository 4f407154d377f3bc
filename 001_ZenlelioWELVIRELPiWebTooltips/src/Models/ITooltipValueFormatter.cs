/*
 * Formats a tooltip value as text; T is contravariant, so a formatter for ITooltipValue also fits
 * derived value types.
 */
namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	public interface ITooltipValueFormatter<in T>
		where T : ITooltipValue
	{
		string FormatValue(T value);
	}
}
