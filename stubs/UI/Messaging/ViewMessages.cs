// Stand-in for the outside small view messages of Zenlelio.WELVIREL.PiWeb.UI.Messaging: close the view or overlay, move or
// request the focus, scroll an item into view, show a Windows Forms dialog.
using System;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.PiWeb.UI.Messaging
{
	/// <summary>Asks the view to close with the given dialog result.</summary>
	public class CloseViewMessage : IMessage
	{
		public CloseViewMessage(bool? result)
		{
			Result = result;
		}

		public bool? Result { get; }
	}

	/// <summary>Asks the view to close the overlay it shows, with the given result.</summary>
	public class CloseOverlayMessage : IMessage
	{
		public CloseOverlayMessage(bool? result)
		{
			Result = result;
		}

		public bool? Result { get; }
	}

	/// <summary>Asks the view to focus the control with the given name, or itself when no name is given.</summary>
	public class RequestFocusMessage : IMessage
	{
		public RequestFocusMessage()
		{
		}

		public RequestFocusMessage(string elementName)
		{
			ElementName = elementName;
		}

		public string ElementName { get; }
	}

	/// <summary>Asks the view to move the keyboard focus.</summary>
	public class MoveFocusMessage : IMessage
	{
		public enum Direction
		{
			Next,
			Previous
		}

		public MoveFocusMessage(Direction direction)
		{
			FocusDirection = direction;
		}

		public Direction FocusDirection { get; }
	}

	/// <summary>Asks the view to scroll the item into view.</summary>
	public class ScrollIntoViewMessage : IMessage
	{
		public ScrollIntoViewMessage(object item)
		{
			Item = item;
		}

		public object Item { get; }

		/// <summary>True when the item shall also get the focus.</summary>
		public bool FocusItem { get; set; } = true;
	}

	/// <summary>Asks the view to show a Windows Forms dialog; the callback gets the form and its result when it closes.</summary>
	public class ShowWindowsFormMessage : IMessage
	{
		private readonly Action<Form, DialogResult> _Callback;

		public ShowWindowsFormMessage(object sender, Form form, Action<Form, DialogResult> callback)
		{
			Sender = sender;
			Form = form;
			_Callback = callback;
		}

		public object Sender { get; }

		public Form Form { get; }

		/// <summary>Called by the view side when the form is closed.</summary>
		public void Respond(DialogResult result)
		{
			_Callback?.Invoke(Form, result);
		}
	}
}
