/*
 * Holds the highlighted tooltip shapes and raises an event when they change.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;

namespace Zenlelio.WELVIREL.NGPS.TooltipHighlightingService
{
  public interface ITooltipHighlightingService
  {
    event EventHandler HighlightedTooltipsChanged;
    TooltipShape[] HighlightedTooltipShapes { get; set; }
  }
}
