/*
 * Applies page status to a set of pages. The cache of binding information per key is optional and
 * null by default.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Data.PageStatus {
	public interface IPageStatusCalculationService {
		void ApplyPageStatusToPages(System.Collections.Generic.IEnumerable<Page> pages, System.Collections.Generic.Dictionary<PageStatusCacheKey, DataBinding.PageDataBindingInformation> pageStatusCache = null);
	}
}
