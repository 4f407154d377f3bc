// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Util.ITaskRunner (for the task
// manager of the UI stand-in): runs tasks that report their progress to a notifier.
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public interface ITaskRunner
	{
		Task Run(Func<Notifier, CancellationToken, Task> function, string caption = null);

		Task<T> Run<T>(Func<Notifier, CancellationToken, Task<T>> function, string caption = null);

		Task RunWithoutCancellation(Func<Notifier, Task> function, string caption = null);

		Task<T> RunWithoutCancellation<T>(Func<Notifier, Task<T>> function, string caption = null);
	}
}
