/*
 * Supplies tooltip shapes, by default unfiltered, and how each tooltip's anchor point is
 * determined.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
  public interface ITooltipProvider
  {
    TooltipPointDetermination TooltipPointDetermination { get;  }

    IEnumerable<TooltipShape> GetTooltipShapes(ToolTipShapesFilterType toolTipShapesFilterType = ToolTipShapesFilterType.All);
  }
}
