// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay.TaskViewModel: one task that a
// progress overlay shows while it runs; it keeps the state and the error of its last run.
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay
{
	public class TaskViewModel : ViewModelBase
	{
		#region members

		private string _Caption;
		private Notifier _Notifier;
		private bool _IsInProgress;
		private bool _IsCompleted;
		private Exception _Exception;
		private CancellationTokenSource _CancellationTokenSource;

		#endregion

		#region constructors

		public TaskViewModel()
		{
			CancelCommand = new Command(Cancel, () => _CancellationTokenSource != null && !_CancellationTokenSource.IsCancellationRequested);
		}

		#endregion

		#region properties

		public string Caption
		{
			get => _Caption;
			private set => Set(ref _Caption, value);
		}

		/// <summary>The notifier of the running task; null when no task runs.</summary>
		public Notifier Notifier
		{
			get => _Notifier;
			private set => Set(ref _Notifier, value);
		}

		public bool IsInProgress
		{
			get => _IsInProgress;
			private set => Set(ref _IsInProgress, value);
		}

		/// <summary>True when the last run ended without error and without being cancelled.</summary>
		public bool IsCompleted
		{
			get => _IsCompleted;
			private set => Set(ref _IsCompleted, value);
		}

		/// <summary>The error of the last run, or null.</summary>
		public Exception Exception
		{
			get => _Exception;
			private set => Set(ref _Exception, value);
		}

		public bool IsFaulted => Exception != null;

		/// <summary>False when the running task cannot be cancelled.</summary>
		public bool CanCancel { get; private set; } = true;

		public ICommand CancelCommand { get; }

		#endregion

		#region methods

		/// <summary>Runs the function; an error is kept in <see cref="Exception"/> and passed on to the caller.</summary>
		public async Task Run(Func<Notifier, CancellationToken, Task> function, string caption = null)
		{
			await Run(async (n, ct) =>
			{
				await function(n, ct);
				return true;
			}, caption, true);
		}

		internal async Task<T> Run<T>(Func<Notifier, CancellationToken, Task<T>> function, string caption, bool canCancel)
		{
			if (function == null)
				throw new ArgumentNullException(nameof(function));

			var cancellationTokenSource = new CancellationTokenSource();
			_CancellationTokenSource = cancellationTokenSource;
			CanCancel = canCancel;
			Caption = caption;
			Notifier = new Notifier();
			Exception = null;
			IsCompleted = false;
			IsInProgress = true;
			CancelCommand.Refresh();
			try
			{
				var result = await function(Notifier, cancellationTokenSource.Token);
				IsCompleted = !cancellationTokenSource.IsCancellationRequested;
				return result;
			}
			catch (Exception exception)
			{
				Exception = exception;
				RaisePropertyChanged(nameof(IsFaulted));
				throw;
			}
			finally
			{
				if (_CancellationTokenSource == cancellationTokenSource)
					_CancellationTokenSource = null;

				IsInProgress = false;
				Notifier = null;
				CancelCommand.Refresh();
			}
		}

		public void Cancel()
		{
			if (CanCancel)
				_CancellationTokenSource?.Cancel();

			CancelCommand.Refresh();
		}

		#endregion
	}
}
