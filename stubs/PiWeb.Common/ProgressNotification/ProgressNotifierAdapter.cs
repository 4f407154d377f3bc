// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.ProgressNotifierAdapter: passes a
// progress (0 to 1) on to a notifier (for the CAD deviation analysis view model).
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	/// <summary>
	/// Opens a scope of 100 units on the notifier and sets its position from the reported progress;
	/// disposing closes the scope.
	/// </summary>
	public sealed class ProgressNotifierAdapter : IProgress<double>, IDisposable
	{
		private readonly INotifier _Notifier;
		private readonly IDisposable _Scope;

		public ProgressNotifierAdapter(INotifier notifier)
		{
			_Notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
			_Scope = _Notifier.PushScope(100);
		}

		public void Report(double value)
		{
			_Notifier.SetProgress((int)System.Math.Round(System.Math.Max(0.0, System.Math.Min(1.0, value)) * 100.0));
		}

		public void Dispose()
		{
			_Scope.Dispose();
		}
	}
}
