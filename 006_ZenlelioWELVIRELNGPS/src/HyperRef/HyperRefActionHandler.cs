/*
 * Bundles a SelectionHighlighter and a Messenger, each created once per handler instance and
 * exposed read-only.
 */
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.HyperRef
{
    public class HyperRefActionHandler
    {
        public SelectionHighlighter SelectionHighlighter { get; } = new SelectionHighlighter();

        public IMessenger HyperRefExecutionMessenger { get; } = new Messenger();
    }
}
