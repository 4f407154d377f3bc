// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea.NotificationViewModel: one
// message in a notification area, with its kind and the actions it offers.
using System.Collections.ObjectModel;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea
{
	public class NotificationViewModel : ViewModelBase
	{
		#region members

		private NotificationType _NotificationType;
		private string _Message;
		private bool _CanClose;

		#endregion

		#region constructors

		/// <param name="identifier">Lets the owner find the notification again; may be null.</param>
		public NotificationViewModel(string identifier)
		{
			Identifier = identifier;
		}

		#endregion

		#region properties

		public string Identifier { get; }

		public NotificationType NotificationType
		{
			get => _NotificationType;
			set => Set(ref _NotificationType, value);
		}

		public string Message
		{
			get => _Message;
			set => Set(ref _Message, value);
		}

		public bool CanClose
		{
			get => _CanClose;
			set => Set(ref _CanClose, value);
		}

		/// <summary>True for a notification that stays until it is closed or removed, even when newer ones arrive.</summary>
		public bool IsSticky { get; set; }

		public ObservableCollection<CommandViewModel> Actions { get; } = new ObservableCollection<CommandViewModel>();

		#endregion

		#region methods

		public void AddAction(string text, ICommand command)
		{
			Actions.Add(new CommandViewModel(text, command));
		}

		#endregion
	}
}
