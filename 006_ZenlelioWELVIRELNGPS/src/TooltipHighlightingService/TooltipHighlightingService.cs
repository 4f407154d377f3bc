/*
 * Holds the tooltip shapes currently highlighted and notifies listeners whenever that array is
 * assigned.
 */
using System;

using Zenlelio.WELVIREL.NGPS.Element.Tooltips;

namespace Zenlelio.WELVIREL.NGPS.TooltipHighlightingService
{
    public class TooltipHighlightingService : ITooltipHighlightingService
    {
        public event EventHandler HighlightedTooltipsChanged;

		public TooltipShape[] HighlightedTooltipShapes
        {
            get
            {
				return _HighlightedTooltipShapes;
            }

            set
            {
				// Null becomes a shared empty array so readers never see null; the event is raised
				// on every assignment, even of the same array.
				_HighlightedTooltipShapes = value ?? EmptyTooltipShapes;
                HighlightedTooltipsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

#pragma warning disable  CA1819
		private TooltipShape[] _HighlightedTooltipShapes = EmptyTooltipShapes;
#pragma warning restore  CA1819
		private static readonly TooltipShape[] EmptyTooltipShapes = new TooltipShape[0];
    }
}
