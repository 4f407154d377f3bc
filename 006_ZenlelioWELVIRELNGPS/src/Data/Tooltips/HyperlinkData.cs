/*
 * Pairs a required action, run when the link is activated, with an optional tooltip object of any
 * type.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
    public class HyperlinkData
    {
        public HyperlinkData(Action action, object tooltip = null)
        {
            this.Action = action ?? throw new System.ArgumentNullException(nameof(action));
            this.Tooltip = tooltip;
        }

        public Action Action { get; }

        public object Tooltip { get; }
    }
}
