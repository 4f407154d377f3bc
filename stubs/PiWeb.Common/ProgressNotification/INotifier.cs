// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.INotifier: what a running task
// reports: its progress within nested scopes, its current message and its errors.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	public interface INotifier
	{
		event EventHandler<ErrorEventArgs> OnError;

		ProgressMode ProgressMode { get; set; }

		/// <summary>
		/// Opens a scope that covers <paramref name="range"/> units of the current scope (which counts 0 to 100 unless
		/// given otherwise) and counts 0 to 100 itself; disposing it moves the progress to the scope's end.
		/// </summary>
		IDisposable PushScope(int range);

		/// <summary>
		/// Opens a scope that covers <paramref name="range"/> units of the current scope and counts from
		/// <paramref name="minimum"/> to <paramref name="maximum"/>.
		/// </summary>
		IDisposable PushScope(int range, int minimum, int maximum);

		/// <summary>
		/// Advances the current scope by one.
		/// </summary>
		void SetProgress();

		/// <summary>
		/// Sets the position in the current scope.
		/// </summary>
		void SetProgress(int value);

		/// <summary>
		/// Shows <paramref name="message"/> until the returned object is disposed.
		/// </summary>
		IDisposable PushMessage(string message);

		/// <summary>
		/// Replaces the message shown now.
		/// </summary>
		void SendMessage(string message);

		void Error(Exception exception, string message = null);
	}
}
