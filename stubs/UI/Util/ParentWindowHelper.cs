// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Util.ParentWindowHelper: finds the window that holds a
// visual, also when that window is not a WPF window, and makes it the owner of a new window.
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public static class ParentWindowHelper
	{
		/// <summary>The handle of the window that shows the visual, or null when it is not shown.</summary>
		public static IntPtr? FindWindowHandle(Visual visual)
		{
			if (visual == null)
				return null;

			var source = PresentationSource.FromVisual(visual) as HwndSource;
			return source?.Handle;
		}

		/// <summary>Makes the window that shows the visual the owner of <paramref name="window"/>.</summary>
		public static void FindAndSetOwnerWindow(Window window, Visual visual)
		{
			if (window == null || visual == null)
				return;

			var owner = Window.GetWindow(visual);
			if (owner != null && owner != window)
			{
				window.Owner = owner;
				return;
			}

			var handle = FindWindowHandle(visual);
			if (handle.HasValue)
				new WindowInteropHelper(window).Owner = handle.Value;
		}

		/// <summary>Shows the window as a dialog owned by the window that shows the visual.</summary>
		public static bool? ShowDialogInterop(this Window window, Visual visual)
		{
			FindAndSetOwnerWindow(window, visual);
			return window.ShowDialog();
		}

		/// <summary>Shows the window as a dialog owned by a Windows Forms window.</summary>
		public static bool? ShowDialogInterop(this Window window, System.Windows.Forms.IWin32Window owner)
		{
			if (owner != null)
				new WindowInteropHelper(window).Owner = owner.Handle;
			return window.ShowDialog();
		}
	}
}
