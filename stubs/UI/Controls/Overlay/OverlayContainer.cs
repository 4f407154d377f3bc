// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.Overlay.OverlayContainer: a container that
// shows overlays; it tells when it has moved on the screen.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.Overlay
{
	public class OverlayContainer : ContentControl
	{
		private Point? _Location;

		public OverlayContainer()
		{
			LayoutUpdated += OnLayoutUpdated;
		}

		/// <summary>Raised when the container has moved on the screen.</summary>
		public event EventHandler LocationChanged;

		private void OnLayoutUpdated(object sender, EventArgs e)
		{
			if (PresentationSource.FromVisual(this) == null)
				return;

			var location = PointToScreen(new Point());
			if (_Location == location)
				return;

			_Location = location;
			LocationChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
