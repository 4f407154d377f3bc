// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.ErrorEventArgs: an error reported
// through a notifier.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	public class ErrorEventArgs : EventArgs
	{
		public ErrorEventArgs(Exception exception, string message)
		{
			Exception = exception;
			Message = message ?? exception?.Message;
		}

		public Exception Exception { get; }

		public string Message { get; }
	}
}
