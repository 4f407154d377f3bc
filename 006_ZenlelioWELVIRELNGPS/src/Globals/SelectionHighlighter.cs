/*
 * Forwards highlight requests to a replaceable handler delegate, after removing duplicates and
 * copying them into an array. Clearing sends an empty set, and requests are dropped while no
 * handler is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.NGPS.Globals;

public sealed class SelectionHighlighter
{
  public SelectionHighlighter()
  {
  }

  public SelectionHighlighter(Action<IEnumerable<HighlightInfo>, bool> highlightHandler)
  {
    HighlightHandler = highlightHandler;
  }

  public Action<IEnumerable<HighlightInfo>, bool> HighlightHandler { get; set; }

  public void ClearHighlights()
  {
    Highlight(Enumerable.Empty<HighlightInfo>(), true);
  }

  public void Highlight(IEnumerable<HighlightInfo> highlightedShapes, bool jumpToPage = true)
  {
    if (HighlightHandler == null)
      return;

    // A null sequence is ignored rather than treated as a clear.
    if (highlightedShapes != null)
      HighlightHandler(highlightedShapes.Distinct().ToArray(), jumpToPage);
  }

  public void Highlight(HighlightInfo highlightShape)
  {
    Highlight(new[] { highlightShape }, true);
  }
}
