// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.DispatcherHelper: runs code on the thread of the
// application's dispatcher.
using System;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class DispatcherHelper
	{
		/// <summary>Runs the action on the application's dispatcher and waits for it; without an application it runs at once.</summary>
		public static void RunDispatcherAction(Action action)
		{
			var dispatcher = Application.Current?.Dispatcher;
			if (dispatcher == null || dispatcher.CheckAccess())
				action();
			else
				dispatcher.Invoke(action);
		}
	}
}
