// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.BackgroundTask and
// BackgroundTask<T>: a piece of work that runs on the thread pool when asked, reports to a notifier and can be cancelled.
// A new run cancels the one still going.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	public class BackgroundTask<T>
	{
		#region members

		private readonly Func<Notifier, CancellationToken, T> _Work;
		private readonly bool _RunSynchronously;
		private readonly object _Lock = new object();
		private CancellationTokenSource _Cancellation;
		private Task<T> _Running;

		#endregion

		#region constructors

		/// <summary>
		/// Creates a task for <paramref name="work"/>; it runs on the thread pool unless <paramref name="runSynchronously"/>
		/// is set, then on the thread that starts it.
		/// </summary>
		public BackgroundTask(Func<Notifier, CancellationToken, T> work, bool runSynchronously = false)
		{
			_Work = work ?? throw new ArgumentNullException(nameof(work));
			_RunSynchronously = runSynchronously;
		}

		#endregion

		#region properties

		public bool IsRunning
		{
			get
			{
				lock (_Lock)
					return _Running != null && !_Running.IsCompleted;
			}
		}

		#endregion

		#region methods

		public Task<T> RunAsync()
		{
			return RunAsync(new Notifier());
		}

		/// <summary>
		/// Starts the work, reporting to <paramref name="notifier"/>; a cancelled run ends in an <see cref="OperationCanceledException"/>.
		/// </summary>
		public Task<T> RunAsync(Notifier notifier)
		{
			CancellationTokenSource cancellation;
			lock (_Lock)
			{
				_Cancellation?.Cancel();
				cancellation = _Cancellation = new CancellationTokenSource();
			}

			var token = cancellation.Token;
			var notifierToUse = notifier ?? new Notifier();
			Task<T> task;
			if (_RunSynchronously)
			{
				var source = new TaskCompletionSource<T>();
				try
				{
					source.SetResult(Execute(notifierToUse, token));
				}
				catch (OperationCanceledException)
				{
					source.SetCanceled();
				}
				catch (Exception exception)
				{
					source.SetException(exception);
				}

				task = source.Task;
			}
			else
			{
				task = Task.Run(() => Execute(notifierToUse, token), token);
			}

			lock (_Lock)
				_Running = task;

			return task;
		}

		private T Execute(Notifier notifier, CancellationToken token)
		{
			token.ThrowIfCancellationRequested();
			var result = _Work(notifier, token);
			token.ThrowIfCancellationRequested();
			return result;
		}

		public void Cancel()
		{
			lock (_Lock)
				_Cancellation?.Cancel();
		}

		/// <summary>
		/// Cancels the run going on and waits until it has ended.
		/// </summary>
		public async Task CancelAsync()
		{
			Task running;
			lock (_Lock)
			{
				_Cancellation?.Cancel();
				running = _Running;
			}

			if (running == null)
				return;

			try
			{
				await running.ConfigureAwait(false);
			}
			catch (Exception)
			{
				// The end of a cancelled or failed run is all that is waited for here.
			}
		}

		#endregion
	}

	/// <summary>
	/// A <see cref="BackgroundTask{T}"/> without a result.
	/// </summary>
	public class BackgroundTask : BackgroundTask<object>
	{
		public BackgroundTask(Action<Notifier, CancellationToken> work, bool runSynchronously = false)
			: base(WrapWork(work), runSynchronously)
		{
		}

		private static Func<Notifier, CancellationToken, object> WrapWork(Action<Notifier, CancellationToken> work)
		{
			if (work == null)
				throw new ArgumentNullException(nameof(work));

			return (notifier, token) =>
			{
				work(notifier, token);
				return null;
			};
		}
	}
}
