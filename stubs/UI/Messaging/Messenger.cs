// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Messaging.Messenger: delivers each message to the
// recipients registered for its type (or a base type of it), in the order they registered.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	public class Messenger : IMessenger
	{
		#region members

		private readonly List<Registration> _Registrations = new List<Registration>();

		#endregion

		#region methods

		/// <summary>Registers the recipient for messages of type <typeparamref name="TMessage"/> and of types derived from it.</summary>
		public void Register<TMessage>(object recipient, Action<TMessage> action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			lock (_Registrations)
				_Registrations.Add(new Registration(recipient, typeof(TMessage), message => action((TMessage)message)));
		}

		/// <summary>Removes every registration of the recipient.</summary>
		public void Unregister(object recipient)
		{
			lock (_Registrations)
				_Registrations.RemoveAll(r => ReferenceEquals(r.Recipient, recipient));
		}

		public void Send<TMessage>(TMessage message)
		{
			if (message == null)
				return;

			Registration[] receivers;
			lock (_Registrations)
				receivers = _Registrations.Where(r => r.MessageType.IsInstanceOfType(message)).ToArray();

			foreach (var receiver in receivers)
				receiver.Action(message);
		}

		public bool? RequestView(INotifyPropertyChanged viewModel, bool modal = true, bool asWindow = true)
		{
			bool? result = null;
			Send(new RequestViewMessage(viewModel, r => result = r, modal, asWindow));
			return result;
		}

		public MessageBoxResult ShowDialog(string caption, string text, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxOptions options = MessageBoxOptions.None, MessageBoxResult defaultResult = MessageBoxResult.None)
		{
			var result = defaultResult;
			Send(new DialogMessage(text, r => result = r)
			{
				Caption = caption,
				Button = button,
				Icon = image,
				Options = options,
				DefaultResult = defaultResult
			});
			return result;
		}

		#endregion

		#region class Registration

		private sealed class Registration
		{
			public Registration(object recipient, Type messageType, Action<object> action)
			{
				Recipient = recipient;
				MessageType = messageType;
				Action = action;
			}

			public object Recipient { get; }
			public Type MessageType { get; }
			public Action<object> Action { get; }
		}

		#endregion
	}
}
