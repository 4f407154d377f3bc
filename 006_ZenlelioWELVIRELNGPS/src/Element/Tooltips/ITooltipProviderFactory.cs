/*
 * Gets the tooltip provider of one element or all of a page.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
  public interface ITooltipProviderFactory
  {
    ITooltipProvider GetTooltipProvider(Element element);

    IReadOnlyList<ITooltipProvider> GetTooltipProviders(Page page);
  }
}
