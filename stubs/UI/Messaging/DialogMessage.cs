// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Messaging.DialogMessage: asks the view side to show a
// message box; the view answers through Respond, which calls the sender's callback.
using System;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	public class DialogMessage : IMessage
	{
		#region members

		private readonly Action<MessageBoxResult> _Callback;

		#endregion

		#region constructors

		public DialogMessage(string content, Action<MessageBoxResult> callback = null)
			: this(null, content, callback)
		{
		}

		public DialogMessage(object sender, string content, Action<MessageBoxResult> callback)
		{
			Sender = sender;
			Content = content;
			_Callback = callback;
		}

		#endregion

		#region properties

		public object Sender { get; }

		public string Content { get; }

		public string Caption { get; set; }

		public MessageBoxButton Button { get; set; } = MessageBoxButton.OK;

		public MessageBoxImage Icon { get; set; } = MessageBoxImage.None;

		public MessageBoxOptions Options { get; set; } = MessageBoxOptions.None;

		public MessageBoxResult DefaultResult { get; set; } = MessageBoxResult.None;

		#endregion

		#region methods

		/// <summary>Called by the view side with the user's answer.</summary>
		public void Respond(MessageBoxResult result)
		{
			_Callback?.Invoke(result);
		}

		#endregion
	}
}
