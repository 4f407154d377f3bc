/*
 * Offers one comparer view model for each CompareMode value and writes the chosen comparer into
 * the inspection plan model's Comparer. It rebuilds the list on the dispatcher whenever the model
 * raises Changed. It rebuilds only while the model is connected. Dispose ends that subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class InspectionPlanSortViewModel : ViewModelBase, IDisposable
	{
		#region Constructor

		private readonly IDisposable _Subscription;
		private readonly AbstractInspectionPlanModel _InspectionPlanModel;
		private InspectionPlanEntityComparerViewModel _SelectedComparerViewModel;
		private ObservableCollection<InspectionPlanEntityComparerViewModel> _AvailableComparer = new ObservableCollection<InspectionPlanEntityComparerViewModel>();

		public InspectionPlanSortViewModel(AbstractInspectionPlanModel model)
		{
			_InspectionPlanModel = model;

			_Subscription = Observable.FromEventPattern(_InspectionPlanModel, "Changed")
				.ObserveOnDispatcher()
				.Subscribe(s => LoadItems());

			LoadItems();
		}

		#endregion // Constructor

		#region Commands

		/// <summary>
		/// Each read builds a new command. It can execute only for a non-null view model whose
		/// IsEnabled is true.
		/// </summary>
		public ICommand SetComparerCommand => new RelayCommand<InspectionPlanEntityComparerViewModel>(ExecuteSetComparer, (vm) => vm?.IsEnabled ?? false);

		#endregion Commands

		#region Properties

		/// <summary>
		/// Gets the selected comparer view model.
		/// </summary>
		/// <value>
		/// The selected comparer view model.
		/// </value>
		public InspectionPlanEntityComparerViewModel SelectedComparerViewModel
		{
			get => _SelectedComparerViewModel;
			set
			{
				// Set returns true only when the value actually changed. Clearing the selection to
				// null leaves the model's current comparer in place.
				if (Set(ref _SelectedComparerViewModel, value) && _SelectedComparerViewModel != null)
				{
					_InspectionPlanModel.Comparer = SelectedComparerViewModel.Model;
				}
			}
		}

		/// <summary>
		/// Gets all available comparer.
		/// </summary>
		/// <value>
		/// The view models.
		/// </value>
		public ObservableCollection<InspectionPlanEntityComparerViewModel> AvailableComparer
		{
			get => _AvailableComparer;
			private set => Set(ref _AvailableComparer, value);
		}

		private void ExecuteSetComparer(InspectionPlanEntityComparerViewModel vm)
		{
			SelectedComparerViewModel = vm;
		}

		/// <summary>
		/// Loads the items.
		/// </summary>
		private void LoadItems()
		{
			if (!_InspectionPlanModel.IsConnected)
			{
				return;
			}

			// One entry per CompareMode value, in the order Enum.GetValues returns them.
			var viewModes = Enum.GetValues(typeof(CompareMode)).OfType<CompareMode>();

			AvailableComparer = new ObservableCollection<InspectionPlanEntityComparerViewModel>(
				viewModes
					.Select(InspectionPlanEntityComparer.Create)
					.Select(c => new InspectionPlanEntityComparerViewModel(c, _InspectionPlanModel)));

			var comparer = _InspectionPlanModel.Comparer ?? InspectionPlanEntityComparer.Default;
			// A selection is made only while none exists. A later reload keeps the current
			// selection object and does not look it up in the new list. If no entry's Model equals
			// the model's comparer, or the default when that is null, the selection stays null.
			if (SelectedComparerViewModel == null)
			{
				SelectedComparerViewModel = AvailableComparer.FirstOrDefault(c => c.Model == comparer);
			}
		}
		/// <summary>
		/// Ends the Changed subscription, so reloads stop.
		/// </summary>
		public void Dispose()
		{
			_Subscription?.Dispose();
		}
		#endregion // Properties
	}
}
