// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Messaging.RequestViewMessage: asks the view side to show
// a view for a view model; the view answers through Respond, which calls the sender's callback.
using System;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	public class RequestViewMessage : IMessage
	{
		#region members

		private readonly Action<bool?, INotifyPropertyChanged> _Callback;

		#endregion

		#region constructors

		public RequestViewMessage(INotifyPropertyChanged viewModel, bool wait)
			: this(null, viewModel, (Action<bool?>)null, wait)
		{
		}

		public RequestViewMessage(INotifyPropertyChanged viewModel, Action<bool?> resp = null, bool wait = false, bool asWindow = false)
			: this(null, viewModel, resp, wait, asWindow)
		{
		}

		public RequestViewMessage(INotifyPropertyChanged viewModel, Action<bool?, INotifyPropertyChanged> callback, bool wait = false)
		{
			ViewModel = viewModel;
			_Callback = callback;
			Wait = wait;
		}

		public RequestViewMessage(object sender, INotifyPropertyChanged viewModel, Action<bool?> resp = null, bool wait = false, bool asWindow = false)
		{
			Sender = sender;
			ViewModel = viewModel;
			if (resp != null)
				_Callback = (result, vm) => resp(result);
			Wait = wait;
			AsWindow = asWindow;
		}

		#endregion

		#region properties

		public object Sender { get; }

		/// <summary>The view model for which a view is requested.</summary>
		public INotifyPropertyChanged ViewModel { get; }

		/// <summary>True when the sender waits until the view is closed (modal).</summary>
		public bool Wait { get; }

		/// <summary>True when the view shall be shown in a window of its own.</summary>
		public bool AsWindow { get; }

		#endregion

		#region methods

		/// <summary>Called by the view side when the view is closed.</summary>
		public void Respond(bool? result)
		{
			_Callback?.Invoke(result, ViewModel);
		}

		#endregion
	}
}
