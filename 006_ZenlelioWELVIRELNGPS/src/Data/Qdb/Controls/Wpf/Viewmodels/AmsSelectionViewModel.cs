/*
 * Shows the AMS layers available for the selected page and keeps the page selection service's
 * selected layer in step with the user's choice. The constructor subscribes to the search criteria
 * manager's mode and criteria changes and to the page service's SelectedLayer changes. Each of
 * these events calls Load, which rebuilds the layer list from Model.GetAvailableAmsLayers.
 * Choosing a layer through SelectAmsPageCommand marks it active and writes it back through Save.
 * The highlight commands pass the available layers, or an empty set, to the optional highlight
 * service. Dispose must be called to detach the handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public class AmsSelectionViewModel : ViewModelBase<ISearchCriteriaManager>, IDisposable {

		private readonly IPageSelectionService _PageSelectionService;
		private readonly IElementHighlightService _ElementHighlightService;

		private bool _IsActive;

		private IEnumerable<AmsLayerViewModel> _AmsLayerViewModels = new AmsLayerViewModel[0];

		private bool _IsDefaultPageSelected;

		/// <summary>
		/// Only the page selection service is null-checked. The highlight service may be null, and
		/// the commands then skip highlighting. Load runs last so the list is filled before the
		/// first binding reads it.
		/// </summary>
		public AmsSelectionViewModel(ISearchCriteriaManager model, IPageSelectionService pageSelectionService, IElementHighlightService elementHighlightService) : base(model) {

			if (pageSelectionService == null) {
				throw new ArgumentNullException(nameof(pageSelectionService));
			}

			_PageSelectionService = pageSelectionService;
			_ElementHighlightService = elementHighlightService;

			model.PropertyChanged += SearchCriteriaManager_PropertyChanged;
			model.SearchCriteriaChanged += SearchCriteriaManager_SearchCriteriaChanged;
			_PageSelectionService.PropertyChanged += PageSelectionService_PropertyChanged;

			Load();
		}

		/// <summary>
		/// Each read of a command property builds a new RelayCommand instance.
		/// </summary>
		public ICommand ClearElementHighlightsCommand {
			get {
				return new RelayCommand(ExecuteClearElementHighlights);
			}
		}

		public ICommand HighlightElementsCommand {
			get {
				return new RelayCommand(ExecuteHighlightElements);
			}
		}

		public ICommand SelectAmsPageCommand {
			get {
				return new RelayCommand<AmsLayerViewModel>(ExecuteSelectAmsPage);
			}
		}
		
		/// <summary>
		/// The cast holds because the backing field is only ever assigned arrays, starting with an
		/// empty one.
		/// </summary>
		public AmsLayerViewModel[] AmsLayerViewModels {
			get {
				return (AmsLayerViewModel[]) _AmsLayerViewModels;
			}
			private set {
				Set(ref _AmsLayerViewModels, value, nameof(AmsLayerViewModels));
			}
		}

		public bool IsActive {
			get {
				return _IsActive;
			}
			set {
				Set(ref _IsActive, value, nameof(IsActive));
			}
		}

		public bool IsDefaultPageSelected {
			get {
				return _IsDefaultPageSelected;
			}
			private set {
				Set(ref _IsDefaultPageSelected, value, nameof(IsDefaultPageSelected));
			}
		}

		private void PageSelectionService_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == nameof(IPageSelectionService.SelectedLayer)) {
				Load();
			}
		}

		private void SearchCriteriaManager_SearchCriteriaChanged(object sender, SearchCriteriaChangedEventArgs e) {
			Load();
		}

		private void SearchCriteriaManager_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == nameof(ISearchCriteriaManager.SearchCriteriaMode)) {
				Load();
			}
		}

		private void ExecuteClearElementHighlights() {
			_ElementHighlightService?.Highlight(Enumerable.Empty<Globals.AmsLayer>());
		}

		private void ExecuteHighlightElements() {
			_ElementHighlightService?.Highlight(Model.GetAvailableAmsLayers(_PageSelectionService.SelectedPage));
		}

		/// <summary>
		/// A null argument stands for the default page. Every layer is deactivated,
		/// IsDefaultPageSelected becomes true, and Save writes null. Otherwise only the given layer
		/// stays active.
		/// </summary>
		private void ExecuteSelectAmsPage(AmsLayerViewModel viewModel) {
			var isDefaultPageSelected = viewModel == null;

			foreach (var vm in AmsLayerViewModels) {
				vm.IsActive = false;
			}

			if (isDefaultPageSelected == false) {
				viewModel.IsActive = true;
			}

			IsDefaultPageSelected = isDefaultPageSelected;

			Save();
		}

		private void Load() {
			// A null result leaves IsActive false and the list empty. Each layer view model starts
			// active when it equals the service's current SelectedLayer.
			var models = Model.GetAvailableAmsLayers(_PageSelectionService.SelectedPage)?.ToArray();

			IsActive = !models.IsNullOrEmpty();

			AmsLayerViewModels = models?.Select(d => new AmsLayerViewModel(d, Equals(_PageSelectionService.SelectedLayer, d))).ToArray() ?? new AmsLayerViewModel[0];

			IsDefaultPageSelected = _PageSelectionService.SelectedLayer == null;
		}

		private void Save() {
			// The handler is detached while SelectedLayer is written, so the service's
			// notification does not call Load and rebuild the list being read. The first active
			// layer is written, or null if none is active.
			_PageSelectionService.PropertyChanged -= PageSelectionService_PropertyChanged;
			_PageSelectionService.SelectedLayer = AmsLayerViewModels.Where(vm => vm.IsActive).Select(vm => vm.Model).FirstOrDefault();
			_PageSelectionService.PropertyChanged += PageSelectionService_PropertyChanged;
		}

		public void Dispose() {
			Model.PropertyChanged -= SearchCriteriaManager_PropertyChanged;
			Model.SearchCriteriaChanged -= SearchCriteriaManager_SearchCriteriaChanged;
			_PageSelectionService.PropertyChanged -= PageSelectionService_PropertyChanged;
		}
	}
}
