/*
 * Describes a labelled tooltip value; Emphasize is the only member that callers can also set.
 */
namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	public interface ITooltipValue
	{
		string Label { get; }
		string Content { get; }
		bool IsEmpty { get; }
		bool Emphasize { get; set; }
	}
}
