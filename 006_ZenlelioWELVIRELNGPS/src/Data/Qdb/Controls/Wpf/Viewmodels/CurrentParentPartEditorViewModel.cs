/*
 * A dialog view model for rebinding the data bindings of report pages to a new common parent part.
 * Each PageViewModel gathers the part paths used by the data bindings on its page and works out
 * their common parent. Changing the page selection syncs the checked node of a parts-only
 * inspection plan tree with the parent part the selected pages share. Checking a node in the tree
 * writes that path back to every selected page. Apply rebinds each page that has data bindings,
 * wraps each rebind in the undo/redo callbacks, and then asks the view to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Page = Zenlelio.WELVIREL.NGPS.Page;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class CurrentParentPartEditorViewModel : ViewModelBase
	{
		public NotificationCollection Notifications { get; } = new NotificationCollection();
		public ObservableCollection<PageViewModel> Pages { get; } = new ObservableCollection<PageViewModel>();
		public ObservableCollection<PageViewModel> SelectedPages { get; } = new ObservableCollection<PageViewModel>();

		private readonly ICadDataProvider _CadDataProvider;
		/// <summary>
		/// The same instance is handed to FilteringInspectionPlanModel, so FilterInspectionPlanText
		/// changes its CharacteristicName in place instead of building a new tree model.
		/// </summary>
		private readonly Filter _ActiveFilter = new Filter();

		private bool _ReplaceFullPartPath;
		private bool _AreAllPagesSelected;
		private string _FilterPagesText;
		private string _FilterInspectionPlanText;

		public CurrentParentPartEditorViewModel([NotNull] AbstractInspectionPlanModel inspectionPlanModel, [NotNull] IEnumerable<Page> pages, [NotNull] ICadDataProvider cadDataProvider)
		{
			if (inspectionPlanModel == null)
			{
				throw new ArgumentNullException(nameof(inspectionPlanModel));
			}

			if (pages == null)
			{
				throw new ArgumentNullException(nameof(pages));
			}

			_CadDataProvider = cadDataProvider ?? throw new ArgumentNullException(nameof(cadDataProvider));

			// The commands are created before the connection check, so they exist even when the
			// constructor returns early.
			ApplyCommand = new Command(ExecuteApply);
			ToggleSelectAllPagesCommand = new Command(ExecuteToggleSelectAllPages);

			// With no connection, InspectionPlan stays null, Pages stays empty and nothing listens
			// to the selection, which is why ApplyPathFromSelectedPages checks for a null
			// InspectionPlan.
			if (!inspectionPlanModel.IsConnected)
			{
				return;
			}

			var filteringInspectionPlanModel = new FilteringInspectionPlanModel(inspectionPlanModel, _ActiveFilter) { ShowPartsOnly = true, HideFilteredItems = true };
			var loginRequestHandler = LoginRequestHandlerFactory.CreateFromMessenger(Messenger);

			// Check boxes start hidden, and ApplyPathFromSelectedPages shows them only when a
			// selected page has data bindings; with MultiCheck off, at most one path is meant to
			// be checked.
			InspectionPlan = new InspectionPlanViewModel(filteringInspectionPlanModel, loginRequestHandler, Notifications, false, Messenger)
			{
				ShowCheckBoxes = false,
				MultiCheck = false,
				CheckRekursive = false,
				InitialChecked = false
			};
			InspectionPlan.CheckedStateChanged += InspectionPlanOnCheckedStateChanged;

			foreach (var page in pages)
			{
				// "/" is the fallback name when the model has no connection, and PageViewModel
				// shows it in place of the root path.
				Pages.Add(new PageViewModel(page, inspectionPlanModel.Connection?.Name ?? "/"));
			}

			var collectionView = CollectionViewSource.GetDefaultView(Pages);
			collectionView.Filter += PageFilter;

			// Throttle merges bursts of CollectionChanged events, for example the clear plus 50
			// adds from select-all, into one sync after 100 ms of quiet. Throttle fires off the UI
			// thread, so ObserveOnDispatcher moves the callback back to it.
			Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(SelectedPages, "CollectionChanged").Throttle(TimeSpan.FromMilliseconds(100)).ObserveOnDispatcher().Subscribe(_ => ApplyPathFromSelectedPages());
		}

		public ICommand ApplyCommand { get; }
		public ICommand ToggleSelectAllPagesCommand { get; }
		public IMessenger Messenger => MessengerInstance;
		public InspectionPlanViewModel InspectionPlan { get; }

		public bool ReplaceFullPartPath
		{
			get { return _ReplaceFullPartPath; }
			set { Set(ref _ReplaceFullPartPath, value); }
		}

		public bool AreAllPagesSelected
		{
			get { return _AreAllPagesSelected; }
			private set { Set(ref _AreAllPagesSelected, value); }
		}

		public string FilterPagesText
		{
			get { return _FilterPagesText; }
			set
			{
				// The view is refreshed and the tree re-synced only when Set reports a changed
				// value.
				if (Set(ref _FilterPagesText, value))
				{
					CollectionViewSource.GetDefaultView(Pages).Refresh();
					ApplyPathFromSelectedPages();
				}
			}
		}

		public string FilterInspectionPlanText
		{
			get { return _FilterInspectionPlanText; }
			set
			{
				if (Set(ref _FilterInspectionPlanText, value))
				{
					_ActiveFilter.CharacteristicName = FilterInspectionPlanText;
				}
			}
		}

		/// <summary>
		/// ExecuteApply calls these around each page's rebind; when they are null, no undo bracket
		/// is made.
		/// </summary>
		public Action<Page> BeginUndoRedoAction { get; set; }
		public Action<Page> EndUndoRedoAction { get; set; }

		private void ApplyPathFromSelectedPages()
		{
			if (InspectionPlan == null)
			{
				return;
			}

			// Detaching the handler stops the clear and the set below from writing paths back into
			// the pages, or re-checking Root after the clear; it is attached again at the end.
			InspectionPlan.CheckedStateChanged -= InspectionPlanOnCheckedStateChanged;

			InspectionPlan.ShowCheckBoxes = SelectedPages.Count > 0 && SelectedPages.Any(p => p.HasDataBindings);
			InspectionPlan.ClearCheckedPaths();

			// A path is checked only when all selected pages agree, so A/B with A/B checks A/B,
			// while A/B with A/C leaves the tree unchecked.
			if (CompareHelper.HasOneDistinctValue(SelectedPages.Select(p => p.CommonParentPart), out var commonParentPart))
			{
				InspectionPlan.SetCheckedPath(commonParentPart, true, false);
			}

			// This compares against all pages, not just the filtered ones, and tells the toggle
			// command whether to clear or to select everything.
			AreAllPagesSelected = SelectedPages.Count == Pages.Count;

			InspectionPlan.CheckedStateChanged += InspectionPlanOnCheckedStateChanged;
		}

		private void InspectionPlanOnCheckedStateChanged(object sender, CheckedChangedEventArgs e)
		{
			var checkedPath = InspectionPlan.CheckedPaths.FirstOrDefault();

			// Unchecking the last node puts the check back on Root; if that raises the event
			// again, the handler assigns Root to the selected pages.
			if (checkedPath == null)
			{
				InspectionPlan.SetCheckedPath(PathInformation.Root, true, false);
				return;
			}

			// Pages without data bindings get the path too, but ExecuteApply skips them.
			foreach (var page in SelectedPages)
			{
				page.CommonParentPart = checkedPath;
			}
		}

		private bool PageFilter(object item)
		{
			var pageViewModel = item as PageViewModel;

			// A case-insensitive substring match on Name or PathName; a null or empty filter shows
			// every page.
			return pageViewModel != null && (string.IsNullOrEmpty(_FilterPagesText)
											|| (pageViewModel.Name.ToLowerInvariant().Contains(_FilterPagesText.ToLowerInvariant()))
											|| (pageViewModel.PathName.ToLowerInvariant().Contains(_FilterPagesText.ToLowerInvariant())));
		}

		private void ExecuteToggleSelectAllPages()
		{
			// The selection is always cleared first and refilled from all pages, including those
			// hidden by the filter, unless everything was already selected.
			SelectedPages.Clear();
			if (AreAllPagesSelected == false)
			{
				foreach (var page in Pages)
				{
					SelectedPages.Add(page);
				}
			}
		}

		private void ExecuteApply()
		{
			// Each page is rebound to its own CommonParentPart, which the tree may have changed,
			// together with the shared ReplaceFullPartPath flag.
			foreach (var pageViewModel in Pages.Where(p => p.HasDataBindings))
			{
				var page = pageViewModel.Page;

				BeginUndoRedoAction?.Invoke(page);
				page.ChangePageBinding(pageViewModel.CommonParentPart, ReplaceFullPartPath, _CadDataProvider);
				EndUndoRedoAction?.Invoke(page);
			}

			Messenger.Send(new CloseViewMessage(true));
		}

		public class PageViewModel : ViewModelBase
		{
			private readonly string _FallbackConnectionName;

			private PathInformation _CommonParentPart;
			private string _PathName;

			/// <summary>
			/// Collects the part paths from the data bindings of every element found on the page;
			/// the HashSet removes duplicates before the common parent is computed.
			/// </summary>
			public PageViewModel(Page page, string fallbackConnectionName)
			{
				Page = page ?? throw new ArgumentNullException(nameof(page));
				_FallbackConnectionName = fallbackConnectionName ?? throw new ArgumentNullException(nameof(fallbackConnectionName));
				Name = Page.GetLocalizedPageDescription();

				var partPaths = new HashSet<PathInformation>();
				foreach (var element in Page.FindAll(true))
				{
					partPaths.UnionWith(element.GetPartPathsFromDataBinding());
				}

				HasDataBindings = partPaths.Count > 0;
				// Going through the setter also sets PathName for the first time.
				CommonParentPart = partPaths.FindCommonParentPart();
			}

			public Page Page { get; }
			public string Name { get; }

			public PathInformation CommonParentPart
			{
				get { return _CommonParentPart; }
				set
				{
					if (Set(ref _CommonParentPart, value))
					{
						// Root is shown as the connection name rather than its string form.
						PathName = _CommonParentPart == PathInformation.Root ? _FallbackConnectionName : _CommonParentPart.ToString();
					}
				}
			}

			public string PathName
			{
				get { return _PathName; }
				private set { Set(ref _PathName, value); }
			}

			/// <summary>
			/// Set once at construction and not updated when CommonParentPart changes.
			/// </summary>
			public bool HasDataBindings { get; }
		}
	}
}
