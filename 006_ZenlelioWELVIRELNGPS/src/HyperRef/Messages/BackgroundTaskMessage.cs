/*
 * Wraps a background function and its caption in a message. The notifier-only constructor adapts
 * the function to the two-argument form, ignores the token and marks the work as not cancelable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Messages
{
	public class BackgroundTaskMessage : AsyncMessageBase
	{
		#region Ctor(s)

		/// <summary>
		/// Both constructors use the parameterless base constructor, so the inherited Notifier
		/// stays null and CancellationToken stays default.
		/// </summary>
		public BackgroundTaskMessage(Func<Notifier, Task> function, string caption)
		{
			Caption = caption;
			Function = (n, cts) => function(n);
			AllowCancelation = false;
		}

		public BackgroundTaskMessage(Func<Notifier, CancellationToken, Task> function, string caption)
		{
			Caption = caption;
			Function = function;
			AllowCancelation = true;
		}

		#endregion

		#region Properties

		public bool AllowCancelation { get; }

		public string Caption { get; }

		public Func<Notifier, CancellationToken, Task> Function { get; }

		#endregion
	}
}
