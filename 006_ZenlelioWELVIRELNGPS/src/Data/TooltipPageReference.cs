/*
 * Pairs a page with a preview image, both fixed at construction and exposed read-only.
 */
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.Data
{
	public class TooltipPageReference
	{
		public TooltipPageReference(Page page, MemoryEfficientImage preview)
		{
			Page = page;
			Preview = preview;
		}

		public Page Page { get; }
		public MemoryEfficientImage Preview { get; }
	}
}
