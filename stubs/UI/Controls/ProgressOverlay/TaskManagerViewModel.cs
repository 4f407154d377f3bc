// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay.TaskManagerViewModel: runs tasks
// for a view and holds those that are running, so that a progress overlay can show them.
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay
{
	public class TaskManagerViewModel : ViewModelBase, ITaskRunner
	{
		#region constructors

		public TaskManagerViewModel() : this(TimeSpan.FromMilliseconds(500))
		{
		}

		/// <param name="showDelay">How long a task runs before the overlay shows it.</param>
		public TaskManagerViewModel(TimeSpan showDelay)
		{
			ShowDelay = showDelay;
		}

		#endregion

		#region properties

		public TimeSpan ShowDelay { get; }

		/// <summary>The running tasks.</summary>
		public ObservableCollection<TaskViewModel> Tasks { get; } = new ObservableCollection<TaskViewModel>();

		public bool IsBusy => Tasks.Count > 0;

		#endregion

		#region methods

		public Task Run(Func<Notifier, CancellationToken, Task> function, string caption = null)
		{
			return Run(async (n, ct) =>
			{
				await function(n, ct);
				return true;
			}, caption);
		}

		/// <summary>
		/// Runs the function with a caption and an optional second line under it; <paramref name="canCancel"/> tells
		/// whether the overlay offers to cancel it. (for the page reference search of the tooltips)
		/// </summary>
		public Task Run(Func<Notifier, CancellationToken, Task> function, string caption, string subCaption, bool canCancel)
		{
			return RunTask(async (n, ct) =>
			{
				await function(n, ct);
				return true;
			}, string.IsNullOrEmpty(subCaption) ? caption : caption + Environment.NewLine + subCaption, canCancel);
		}

		public Task<T> Run<T>(Func<Notifier, CancellationToken, Task<T>> function, string caption = null)
		{
			return RunTask(function, caption, true);
		}

		public Task RunWithoutCancellation(Func<Notifier, Task> function, string caption = null)
		{
			return RunWithoutCancellation(async n =>
			{
				await function(n);
				return true;
			}, caption);
		}

		public Task<T> RunWithoutCancellation<T>(Func<Notifier, Task<T>> function, string caption = null)
		{
			return RunTask((n, ct) => function(n), caption, false);
		}

		/// <summary>
		/// Returns an observable that runs the function for each subscription and then yields its result, or its
		/// error. After the subscription is disposed, the result is no longer passed on.
		/// </summary>
		public IObservable<T> Observe<T>(Func<Notifier, Task<T>> function, string caption = null)
		{
			return new TaskObservable<T>(() => RunWithoutCancellation(function, caption));
		}

		private async Task<T> RunTask<T>(Func<Notifier, CancellationToken, Task<T>> function, string caption, bool canCancel)
		{
			var task = new TaskViewModel();
			Tasks.Add(task);
			RaisePropertyChanged(nameof(IsBusy));
			try
			{
				return await task.Run(function, caption, canCancel);
			}
			finally
			{
				Tasks.Remove(task);
				RaisePropertyChanged(nameof(IsBusy));
			}
		}

		#endregion

		#region class TaskObservable

		private sealed class TaskObservable<T> : IObservable<T>
		{
			private readonly Func<Task<T>> _Start;

			public TaskObservable(Func<Task<T>> start)
			{
				_Start = start;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				var subscription = new Subscription();
				Forward(observer, subscription);
				return subscription;
			}

			private async void Forward(IObserver<T> observer, Subscription subscription)
			{
				T result;
				try
				{
					result = await _Start();
				}
				catch (Exception exception)
				{
					if (!subscription.IsDisposed)
						observer.OnError(exception);
					return;
				}

				if (subscription.IsDisposed)
					return;

				observer.OnNext(result);
				observer.OnCompleted();
			}
		}

		private sealed class Subscription : IDisposable
		{
			public bool IsDisposed { get; private set; }

			public void Dispose()
			{
				IsDisposed = true;
			}
		}

		#endregion
	}
}
