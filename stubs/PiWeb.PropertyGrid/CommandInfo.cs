// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.PropertyGrid.CommandInfo: a context command of a grid entry
// (copy, paste) with the rule for when the grid offers it.
using System;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public class CommandInfo
	{
		[Flags]
		public enum Rules
		{
			DefaultCanExecute = 1,
			CanExecuteOnDifferentValues = 2,
			SingleSelection = 4,
			ShowCopy = 8,
			ShowPaste = 16,
			Copy = ShowCopy | DefaultCanExecute,
			Paste = ShowPaste | CanExecuteOnDifferentValues,
			All = DefaultCanExecute | CanExecuteOnDifferentValues | ShowCopy | ShowPaste
		}

		/// <param name="action">When the grid offers the command.</param>
		/// <param name="checkExecute">Called with false to ask whether the command can run, with true to run it.</param>
		public CommandInfo(Rules action, Func<bool, bool> checkExecute)
		{
			Action = action;
			CheckExecute = checkExecute ?? throw new ArgumentNullException(nameof(checkExecute));
		}

		public Rules Action { get; }

		public Func<bool, bool> CheckExecute { get; }

		public bool CanExecute()
		{
			return CheckExecute(false);
		}

		/// <summary>Runs the command; returns false when it could not run.</summary>
		public bool Execute()
		{
			return CheckExecute(true);
		}
	}
}
