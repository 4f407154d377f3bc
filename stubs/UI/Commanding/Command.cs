// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.UI.Commanding.Command and Command<T>: commands that call
// the given delegates.
using System;

namespace Zenlelio.WELVIREL.PiWeb.UI.Commanding
{
	public class Command : Command<object>
	{
		public Command(Action execute, Func<bool> canExecute = null)
			: base(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute())
		{
			if (execute == null)
				throw new ArgumentNullException(nameof(execute));
		}
	}

	public class Command<T> : ICommand
	{
		#region members

		private readonly Action<T> _Execute;
		private readonly Func<T, bool> _CanExecute;

		#endregion

		#region constructors

		public Command(Action<T> execute, Func<T, bool> canExecute = null)
		{
			_Execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_CanExecute = canExecute;
		}

		#endregion

		#region events

		public event EventHandler CanExecuteChanged;

		#endregion

		#region methods

		public bool CanExecute(object parameter)
		{
			return _CanExecute == null || _CanExecute(Convert(parameter));
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_Execute(Convert(parameter));
		}

		public void Execute()
		{
			Execute(null);
		}

		public void Refresh()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>A parameter that is not a <typeparamref name="T"/> (e.g. null from an unbound command parameter) counts as default.</summary>
		private static T Convert(object parameter)
		{
			return parameter is T value ? value : default(T);
		}

		#endregion
	}
}
