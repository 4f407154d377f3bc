/*
 * Serves as the shared runtime-modifier view model for formplot elements, grouping sub view models
 * for scale, segment, filter, plot properties and plot detail behind one set of tabs. The detail
 * view model exists from construction, but the other four are created only in ApplyContext from
 * the element and messenger passed there. ApplyContext must therefore run before those properties
 * are used or Cleanup is called. The messenger given to ApplyContext then takes the place of the
 * base one for this class and its subclasses.
 */
using System.Windows.Input;
using System.Reactive;
using System.Reactive.Linq;

using GalaSoft.MvvmLight.CommandWpf;

using Zenlelio.WELVIREL.NGPS.RuntimeModifier;

using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class FormplotBaseViewModel : ViewModelBase, IRuntimeModifier
	{
		#region Members

		private SegmentSelectionViewModel _SegmentSelectionViewModel;
		private ScaleSelectionViewModel _ScaleSelectionViewModel;
		private FilterSelectionViewModel _FilterSelectionViewModel;
		private PlotPropertiesViewModel _PlotPropertiesViewModel;
		private PlotDetailViewModel _PlotDetailViewModel;
		private IMessenger _MessengerInstance;
		/// <summary>
		/// Tab 1 is selected at start. Tab 0 is the one whose selection refreshes the plot detail.
		/// </summary>
		private int _SelectedTab = 1;

		#endregion

		#region Constructors

		public FormplotBaseViewModel(IRuntimeModifierProvider runtimeModifierProvider)
		{
			_PlotDetailViewModel = new PlotDetailViewModel(runtimeModifierProvider);
		}

		#endregion

		#region Properties

		public ICommand SetTabIndexCommand
		{
			get { return new RelayCommand<int>(ExecuteSetTabIndex); }
		}

		public FormplotBase Model { get; private set; }


		/// <summary>
		/// Hides the base property: after ApplyContext it returns the messenger passed there, and
		/// before that it returns the base messenger.
		/// </summary>
		protected IMessenger MessengerInstance
		{
			get
			{
				if (_MessengerInstance != null)
					return _MessengerInstance;
				else
					return base.MessengerInstance;

			}
		}

		public FilterSelectionViewModel FilterSelectionViewModel
		{
			get
			{
				return _FilterSelectionViewModel;
			}
			set
			{
				Set(ref _FilterSelectionViewModel, value);
			}
		}
		public ScaleSelectionViewModel ScaleSelectionViewModel
		{
			get
			{
				return _ScaleSelectionViewModel;
			}
			set
			{
				Set(ref _ScaleSelectionViewModel, value);
			}
		}
		public SegmentSelectionViewModel SegmentSelectionViewModel
		{
			get
			{
				return _SegmentSelectionViewModel;
			}
			set
			{
				Set(ref _SegmentSelectionViewModel, value);
			}
		}
		public PlotPropertiesViewModel PlotPropertiesViewModel
		{
			get
			{
				return _PlotPropertiesViewModel;
			}
			set
			{
				Set(ref _PlotPropertiesViewModel, value);
			}

		}

		public PlotDetailViewModel PlotDetailViewModel
		{
			get { return _PlotDetailViewModel; }
			set { Set(ref _PlotDetailViewModel, value); }
		}

		public int SelectedTab
		{
			get
			{
				return _SelectedTab;
			}
			set
			{
				Set(ref _SelectedTab, value);
			}
		}
		#endregion

		#region Methods


		private void ExecuteSetTabIndex(int index)
		{
			SelectedTab = index;

			// The detail plot is refreshed only on tab 0, and only once the detail view model
			// reports that it is initialized.
			if (SelectedTab == 0 && _PlotDetailViewModel.IsInitialized)
				_PlotDetailViewModel.UpdateDetailFormplot(SelectedTab == 0);


		}

		public override void Cleanup()
		{
			_ScaleSelectionViewModel.Cleanup();
			_SegmentSelectionViewModel.Cleanup();
			_FilterSelectionViewModel.Cleanup();
			_PlotPropertiesViewModel.Cleanup();
			_PlotDetailViewModel.Cleanup();

			base.Cleanup();
		}
		public virtual void ApplyContext(Element element, IMessenger messenger)
		{
			var e = element as FormplotBase;
			if (e == null)
				throw new System.ArgumentException("Only elements inherit from \"" + typeof(FormplotBase).FullName + "\" supported.", "element");

			Model = element as FormplotBase;
			_MessengerInstance = messenger;

			ScaleSelectionViewModel = new ScaleSelectionViewModel(Model, messenger);
			SegmentSelectionViewModel = new SegmentSelectionViewModel(Model, messenger);
			FilterSelectionViewModel = new FilterSelectionViewModel(Model, messenger);
			PlotPropertiesViewModel = new PlotPropertiesViewModel(Model, messenger);
			// The detail view model made in the constructor is reused and given the new context,
			// rather than recreated like the other four.
			_PlotDetailViewModel.ApplyContext(e, messenger);
		}
		#endregion
	}
}
