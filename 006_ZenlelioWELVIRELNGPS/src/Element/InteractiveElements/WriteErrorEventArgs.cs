/*
 * Event arguments that carry a write error message, fixed when constructed.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements
{
    using System;

    public class WriteErrorEventArgs : EventArgs
    {
        public WriteErrorEventArgs(string error)
        {
            Error = error;
        }

        public string Error { get; }
    }
}
