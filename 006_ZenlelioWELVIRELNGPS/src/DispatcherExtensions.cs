using System;
using System.Windows.Threading;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Runs code on a dispatcher's thread without deadlocking when the caller already is on that thread.
	/// </summary>
	internal static class DispatcherExtensions
	{
		/// <summary>Calls <paramref name="callback"/> on the dispatcher's thread and returns its result.</summary>
		public static TResult SecureInvoke<TResult>(this Dispatcher dispatcher, Func<TResult> callback)
		{
			return dispatcher.CheckAccess() ? callback() : dispatcher.Invoke(callback);
		}

		/// <summary>Calls <paramref name="callback"/> on the dispatcher's thread with the given priority and waits for it.</summary>
		public static void SecureInvoke(this Dispatcher dispatcher, Action callback, DispatcherPriority priority)
		{
			if (dispatcher.CheckAccess())
				callback();
			else
				dispatcher.Invoke(callback, priority);
		}

		/// <summary>
		/// Calls <paramref name="action"/> at once when the caller is on the dispatcher's thread, else queues it there
		/// without waiting (for TooltipManager, UpdateInfoViewModel and the inspection plan editor menu).
		/// </summary>
		public static void CheckBeginInvokeOnUI(this Dispatcher dispatcher, Action action)
		{
			if (dispatcher.CheckAccess())
				action();
			else
				dispatcher.BeginInvoke(action);
		}
	}
}
