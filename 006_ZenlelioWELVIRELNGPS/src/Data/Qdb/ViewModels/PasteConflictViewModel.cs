using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.ViewModels
{
	/// <summary>
	/// Asks how pasted items that collide with existing ones are handled: each can be replaced,
	/// renamed or skipped. The caller reads the entries after the view was confirmed.
	/// </summary>
	public class PasteConflictViewModel : ViewModelBase<AbstractInspectionPlanModel>
	{
		public PasteConflictViewModel(AbstractInspectionPlanModel model, IEnumerable<InspectionPlanBase> conflictingItems, PathInformation targetPath)
			: base(model)
		{
			TargetPath = targetPath;
			Items = new ObservableCollection<PasteConflictEntryViewModel>(conflictingItems.Select(item => new PasteConflictEntryViewModel(item)));
		}

		/// <summary>
		/// Where the items are pasted.
		/// </summary>
		public PathInformation TargetPath { get; }

		public ObservableCollection<PasteConflictEntryViewModel> Items { get; }

		public ICommand AcceptCommand => new RelayCommand(() => MessengerInstance.Send(new CloseViewMessage(true)));

		public ICommand CancelCommand => new RelayCommand(() => MessengerInstance.Send(new CloseViewMessage(false)));
	}

	/// <summary>
	/// One colliding item; a disabled entry is skipped like one whose solution is Skip.
	/// </summary>
	public class PasteConflictEntryViewModel : ViewModelBase<InspectionPlanBase>
	{
		private bool _IsEnabled = true;
		private PasteConflictSolution _Solution = PasteConflictSolution.Replace;

		public PasteConflictEntryViewModel(InspectionPlanBase model)
			: base(model)
		{
		}

		public PathInformation Path => Model.Path;

		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { Set(ref _IsEnabled, value); }
		}

		public PasteConflictSolution Solution
		{
			get { return _Solution; }
			set { Set(ref _Solution, value); }
		}
	}
}
