// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.Overlay.RequestOverlayMessage: asks the view to
// show a view model in an overlay above it; the view answers through Respond, which calls the sender's callback.
using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.Overlay
{
	public class RequestOverlayMessage : IMessage
	{
		private readonly Action<bool?> _Callback;

		public RequestOverlayMessage(object viewModel, Action<bool?> callback = null, bool closeOnFocusLost = false)
		{
			ViewModel = viewModel;
			_Callback = callback;
			CloseOnFocusLost = closeOnFocusLost;
		}

		public object ViewModel { get; }

		public bool CloseOnFocusLost { get; }

		public string Title { get; set; }

		public ImageSource Icon { get; set; }

		public bool ShowButtons { get; set; } = true;

		/// <summary>Called by the view side when the overlay is closed.</summary>
		public void Respond(bool? result)
		{
			_Callback?.Invoke(result);
		}
	}
}
