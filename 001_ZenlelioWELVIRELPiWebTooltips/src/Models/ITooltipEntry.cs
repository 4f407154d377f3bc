/*
 * Describes a tooltip entry by its key, with read-only flags for emptiness and collapsibility.
 */
namespace Zenlelio.WELVIREL.PiWeb.Tooltips.Models
{
	public interface ITooltipEntry
	{
		string Key { get; }
		bool IsEmpty { get; }
		bool IsCollapsible { get; }
	}
}
