/*
 * Wraps a VersionInfo change-log entry for editing its comment and, when AllowScheduling permits,
 * scheduling it; a non-null model Timestamp counts as scheduled, and a null one as not scheduled.
 * Closing sends a CloseViewMessage carrying the dialog result over the view model's messenger.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class ChangeLogViewModel : ViewModelBase<VersionInfo>
	{
		private bool _IsReadOnly;

		public ChangeLogViewModel(VersionInfo model, bool allowScheduling) : base(model)
		{
			AllowScheduling = allowScheduling;
		}

		/// <summary>
		/// A new RelayCommand is created on every read of this property.
		/// </summary>
		public ICommand CloseCommand => new RelayCommand<bool>(ExecuteClose);

		public IMessenger Messenger => MessengerInstance;

		public bool AllowScheduling { get; }

		public bool IsReadOnly
		{
			get => _IsReadOnly;
			set => Set(ref _IsReadOnly, value);
		}

		public string Comment
		{
			get => Model.Comment;
			set
			{
				if (Model.Comment == value) return;
				Model.Comment = value;
				RaisePropertyChanged();
			}
		}

		public DateTime Timestamp
		{
			// With no timestamp stored, this reports tomorrow at midnight without writing it to
			// the model.
			get => Model.Timestamp ?? (DateTime.Today + TimeSpan.FromDays(1));
			set
			{
				if (Model.Timestamp == value) return;
				Model.Timestamp = value;
				RaisePropertyChanged();
			}
		}

		public bool ScheduleChanges
		{
			get => Model.Timestamp != null;
			set
			{
				// Switching on stores tomorrow at midnight (today D gives D+1 00:00), and
				// switching off clears the timestamp.
				Model.Timestamp = value ? DateTime.Today + TimeSpan.FromDays(1) : (DateTime?) null;
				// Timestamp is raised too because its shown value depends on the same model field.
				RaisePropertyChanged(nameof(Timestamp));
				RaisePropertyChanged();
			}
		}

		private void ExecuteClose(bool dialogResult)
		{
			Messenger.Send(new CloseViewMessage(dialogResult));
		}
	}
}
