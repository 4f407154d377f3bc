/*
 * Tooltip control: a switchable active flag, hiding, and removing pinned tooltips everywhere or on
 * given pages.
 */
namespace Zenlelio.WELVIREL.NGPS.Controls {
	public interface ITooltipService {
		bool TooltipActive { get; set; }

		void HideTooltip();

		void RemoveAllPinnedTooltips();

		void RemovePinnedTooltips(params Page[] pages);
	}
}
