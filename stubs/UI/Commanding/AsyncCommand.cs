// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.UI.Commanding.AsyncCommand and AsyncCommand<T>: commands
// that run a task; unless allowed, a command cannot be executed again while its task runs.
using System;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.PiWeb.UI.Commanding
{
	public class AsyncCommand : AsyncCommand<object>
	{
		public AsyncCommand(Func<Task> execute, bool canExecuteWhileExecuting = false)
			: this(execute, null, canExecuteWhileExecuting)
		{
		}

		public AsyncCommand(Func<Task> execute, Func<bool> canExecute, bool canExecuteWhileExecuting = false)
			: base(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute(), canExecuteWhileExecuting)
		{
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));
		}
	}

	public class AsyncCommand<T> : IAsyncCommand
	{
		#region members

		private readonly Func<T, Task> _Execute;
		private readonly Func<T, bool> _CanExecute;
		private readonly bool _CanExecuteWhileExecuting;
		private int _RunningCount;

		#endregion

		#region constructors

		public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool canExecuteWhileExecuting = false)
		{
			_Execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_CanExecute = canExecute;
			_CanExecuteWhileExecuting = canExecuteWhileExecuting;
		}

		public AsyncCommand(Func<T, Task> execute, bool canExecuteWhileExecuting)
			: this(execute, null, canExecuteWhileExecuting)
		{
		}

		#endregion

		#region events

		public event EventHandler CanExecuteChanged;

		#endregion

		#region properties

		public bool IsExecuting => _RunningCount > 0;

		#endregion

		#region methods

		public bool CanExecute(object parameter)
		{
			if (IsExecuting && !_CanExecuteWhileExecuting)
				return false;

			return _CanExecute == null || _CanExecute(Convert(parameter));
		}

		public async void Execute(object parameter)
		{
			await ExecuteAsync(parameter);
		}

		public async Task ExecuteAsync(object parameter)
		{
			if (!CanExecute(parameter))
				return;

			_RunningCount++;
			Refresh();
			try
			{
				await _Execute(Convert(parameter));
			}
			finally
			{
				_RunningCount--;
				Refresh();
			}
		}

		public void Execute()
		{
			Execute(null);
		}

		public void Refresh()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		private static T Convert(object parameter)
		{
			return parameter is T value ? value : default(T);
		}

		#endregion
	}
}
