using System;
using System.Collections.Generic;
using log4net;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Runs clean-up actions, such as deleting temporary files, when the application exits.
	/// </summary>
	public static class ApplicationInteropHelper
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationInteropHelper));
		private static readonly List<Action> ExitActions = new List<Action>();
		private static bool _Registered;

		/// <summary>
		/// Runs <paramref name="action"/> when the process exits; a failing action is logged and the others still run.
		/// </summary>
		public static void ScheduleExitAction(Action action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			lock (ExitActions)
			{
				ExitActions.Add(action);
				if (_Registered)
					return;

				AppDomain.CurrentDomain.ProcessExit += (sender, e) => RunExitActions();
				_Registered = true;
			}
		}

		private static void RunExitActions()
		{
			Action[] actions;
			lock (ExitActions)
			{
				actions = ExitActions.ToArray();
				ExitActions.Clear();
			}

			foreach (var action in actions)
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Log.Warn("An exit action failed.", ex);
				}
			}
		}
	}
}
