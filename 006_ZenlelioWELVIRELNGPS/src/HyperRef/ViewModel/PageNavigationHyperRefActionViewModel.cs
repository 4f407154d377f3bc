/*
 * Edits a page-navigation action. The user picks the target page of the current report either by
 * typing a 1-based number into PageIndexText or by selecting an entry in a list filtered by name,
 * and the code keeps Model.PageID, Model.PageIndex, the text and the entries' selection flags in
 * step. GetTargetPage resolves the page from the stored ID first and falls back to the stored
 * index; the constructor, SpecificPageText, SetPageIndex and InitializePageEntries all rely on it.
 * OnInitialize must run once Report is set, because it builds the entry array and collection view
 * that the filter and the index setter use. The remaining properties pass straight through to the
 * model with change notification.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.Properties;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Globals;
using ICommand = System.Windows.Input.ICommand;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
   using Resources = Zenlelio.WELVIREL.NGPS.Properties.Resources;

   public class PageNavigationHyperRefActionViewModel : HyperRefActionViewModel<PageNavigationHyperRefAction>, IDataErrorInfo
      {
		#region Fields

		/// <summary>
		/// Holds the 1-based page number exactly as typed, which may be invalid; errors are
		/// reported through the IDataErrorInfo indexer.
		/// </summary>
		private string _PageIndexText;
		private string _PageNameSearchFilter;
		private PageEntryViewModel[] _PageEntries;
		/// <summary>
		/// Stays null until UpdatePageFilter first runs, so InitializePageEntries installs no
		/// filter and every entry shows.
		/// </summary>
		private Predicate<object> _PageEntriesFilter;

		#endregion



		/// <summary>
		/// Subscribes first so that later Report changes refresh PageEntries; SetPageIndex fills
		/// the text here only if Report is already set, because GetTargetPage returns null
		/// otherwise.
		/// </summary>
		public PageNavigationHyperRefActionViewModel()
         {
            PropertyChanged += PageNavigationHyperRefActionViewModel_PropertyChanged;
			SetPageIndex();
		}



		#region Properties

		#region Commands

		/// <summary>
		/// Each read of the property builds a new RelayCommand.
		/// </summary>
		public ICommand SelectFavoriteFromFileCommand => new RelayCommand(ExecuteSelectFavoriteFromFile);
		public ICommand SelectFavoriteCommand => new RelayCommand<QdbSearchCriteriaFavoriteViewModel>(ExecuteSelectFavorite);

		#endregion

		public ObservableCollection<QdbSearchCriteriaFavoriteViewModel> Favorites { get; } = new ObservableCollection<QdbSearchCriteriaFavoriteViewModel>();
		public ICollectionView PageEntriesItemsView { get; private set; }

		/// <summary>
		/// Gives "3 - Title" for the page at index 2 when it has a description and "3" when it has
		/// none. Returns empty when no page resolves, or when the page was found only through the
		/// index fallback (specificPage false).
		/// </summary>
		public string SpecificPageText
			{
			get
				{
				bool specificPage;
				var page = GetTargetPage(out specificPage);
				if (page != null && specificPage)
					{
					var text = (page.PageIndex + 1).ToString(CultureInfo.CurrentCulture);
					if (!string.IsNullOrEmpty(page.GetLocalizedPageDescription()))
						{
						text += " - " + page.GetLocalizedPageDescription();
						}
					return text;
					}
				return "";
				}
			}

		public string PageNameSearchFilter
			{
			get { return _PageNameSearchFilter; }
			set
				{
				// Only a real change rebuilds the filter, and rebuilding needs the
				// PageEntriesItemsView created in OnInitialize.
				if (Set(ref _PageNameSearchFilter, value))
					UpdatePageFilter();
				}
			}

		public string PageIndexText
			{
			get { return _PageIndexText; }
			set
				{
				// Set returns false for unchanged text, so nothing below runs and no notification
				// is raised.
				if (!Set(ref _PageIndexText, value))
					return;

                  // Validation reads the backing field that was just assigned, so it checks the
                  // new value; invalid text is still stored for the error display, but the model
                  // is left untouched.
                  if (string.IsNullOrEmpty(ValidatePageIndexText()))
				{
						// Converts the 1-based text to the 0-based model: typing "4" stores
						// PageIndex 3 and the ID of Report.Pages[3], then marks only the matching
						// entry as selected, which needs _PageEntries from OnInitialize.
						var index = int.Parse(value);
						if (index <= Report.Pages.Count)
						{
							Model.PageIndex = index - 1;
							Model.PageID = Report.Pages[index - 1].ID;
							_PageEntries.ForEach(pageEntry => pageEntry.IsSelected = pageEntry.Model.ID == Model.PageID);
						}
					else
						{
							Model.PageIndex = index - 1;
						}
					}
				// Raised even when validation fails; the description follows the model, so it
				// shows the previously chosen page in that case.
				RaisePropertyChanged("SpecificPageText");
				}

			

		}

		/// <summary>
		/// Stays null until OnInitialize builds the array.
		/// </summary>
		public PageEntryViewModel[] PageEntries => _PageEntries;
		public int FavoritesCount => Favorites.Count;

		public bool ApplyDataBinding
			{
			get => Model.ApplyDatabindingFromSourceElement;
			set
				{
				if (Model.ApplyDatabindingFromSourceElement != value)
					{
					Model.ApplyDatabindingFromSourceElement = value;
					RaisePropertyChanged(nameof(ApplyDataBinding));
					}
				}
			}

		/// <summary>
		/// Checkbox view of ApplySearchCriteriaMode: any mode other than None reads as true, and
		/// setting true always picks Element, so any other non-None mode is replaced.
		/// </summary>
		public bool ApplySearchCriterion
			{
			get => Model.ApplySearchCriteriaMode != ApplySearchCriteriaMode.None;
			set => ApplySearchCriteriaMode = value ? ApplySearchCriteriaMode.Element : ApplySearchCriteriaMode.None;
			}

		public ApplySearchCriteriaMode ApplySearchCriteriaMode
			{
			get => Model.ApplySearchCriteriaMode;
			set
				{
				if (Model.ApplySearchCriteriaMode != value)
					{
					Model.ApplySearchCriteriaMode = value;
					RaisePropertyChanged(nameof(ApplySearchCriteriaMode));
					}
				}
			}

		/// <summary>
		/// The getter wraps Model.Favorite in a new view model on every read. The setter compares
		/// the underlying models by reference, so assigning a new wrapper around the same favorite
		/// raises no notification.
		/// </summary>
		public QdbSearchCriteriaFavoriteViewModel Favorite
			{
			get => Model.Favorite == null
					  ? null
					  : new QdbSearchCriteriaFavoriteViewModel(Model.Favorite);
			set
				{
				if (!ReferenceEquals(Model.Favorite, value?.Model))
					{
					Model.Favorite = value?.Model;
					RaisePropertyChanged(nameof(Favorite));
					}
				}
			}

		public bool UseMultiType
			{
			get => Model.UseMultiType;
			set
				{
				if (Model.UseMultiType != value)
					{
					Model.UseMultiType = value;
					RaisePropertyChanged(nameof(UseMultiType));
					}
				}
			}

		public bool UseDataNames
			{
			get => Model.UseDataNames;
			set
				{
				if (Model.UseDataNames != value)
					{
					Model.UseDataNames = value;
					RaisePropertyChanged(nameof(UseDataNames));
					}
				}
			}

		public bool UseInspectionPlanFilter
			{
			get => Model.UseInspectionPlanFilter;
			set
				{
				if (Model.UseInspectionPlanFilter != value)
					{
					Model.UseInspectionPlanFilter = value;
					RaisePropertyChanged(nameof(UseInspectionPlanFilter));
					}
				}
			}

		public bool UseAdvancedFilter
			{
			get => Model.UseAdvancedFilter;
			set
				{
				if (Model.UseAdvancedFilter != value)
					{
					Model.UseAdvancedFilter = value;
					RaisePropertyChanged(nameof(UseAdvancedFilter));
					}
				}
			}

		#endregion



		/// <summary>
		/// Builds the page list and the favorites, then fills the index text from the resolved
		/// page. The text is written to the field directly, so the model is not rewritten.
		/// </summary>
		protected override void OnInitialize()
			{
			base.OnInitialize();

			InitializePageEntries();
			PopulateFavorites();
			SetPageIndex();
			}

		private void InitializePageEntries()
			{
			// When no page resolves, selectedPage is null and no entry starts selected.
			var selectedPage = GetTargetPage(out var _);

				// All entries share this one command instance; it calls ExecuteSelectPage with the
				// clicked entry.
				var selectCommand = new Command<PageEntryViewModel>(ExecuteSelectPage);
			_PageEntries = Report.Pages
									.Select(p => new PageEntryViewModel(p, selectCommand, Equals(p, selectedPage)))
								   .ToArray();
			// WPF list bindings to the array use its default view, so the Filter set here decides
			// which entries the list shows.
			PageEntriesItemsView = CollectionViewSource.GetDefaultView(_PageEntries);
			PageEntriesItemsView.Filter = _PageEntriesFilter;
			}

		private void PopulateFavorites()
			{
			Favorites.Clear();

			// With no report, or when GetFavorites returns null, Favorites stays empty after the
			// Clear.
			var favorites = Report?.DataProvider.FavoriteManager.GetFavorites();
			if (favorites != null)
				{
				foreach (var favorite in favorites)
					{
					Favorites.Add(new QdbSearchCriteriaFavoriteViewModel(favorite));
					}
				}
				
			}

		/// <summary>
		/// Writes the 1-based number of the resolved page to the backing field, bypassing the
		/// PageIndexText setter; when no page resolves, the previous text remains.
		/// </summary>
		private void SetPageIndex()
			{
			var page = GetTargetPage(out var _);

			if (page != null)
				_PageIndexText = (page.PageIndex + 1).ToString(CultureInfo.CurrentCulture);
			}

		/// <summary>
		/// Looks up the page by ID first, then falls back to the stored index if it lies in
		/// 0..Pages.Count-1. specificPage is false only when the fallback supplied the page.
		/// Example: with an empty PageID in a five-page report, PageIndex 2 returns Pages[2] with
		/// specificPage false, while PageIndex 7 returns null with specificPage still true.
		/// </summary>
		private Page GetTargetPage(out bool specificPage)
			{
			specificPage = true;

			if (Report == null)
				return null;

			Page page = null;
			if (Model.PageID != PageID.Empty)
				page = Report.Pages[Model.PageID];

			if (page == null && Model.PageIndex.HasValue &&
				Model.PageIndex.Value >= 0 && Model.PageIndex.Value < Report.Pages.Count)
				{
				page = Report.Pages[Model.PageIndex.Value];
				specificPage = false;
				}

			return page;
			}

		/// <summary>
		/// Case-insensitive substring match on the entry name, which includes the page number, so
		/// the filter "2" also matches "12 - Summary". An empty or whitespace-only filter shows
		/// every entry.
		/// </summary>
		private bool IsVisiblePage(PageEntryViewModel viewModel)
			{
			return string.IsNullOrWhiteSpace(PageNameSearchFilter) ||
					viewModel.Name.ToLower().Contains(PageNameSearchFilter.ToLower());
			}

		#region Validation

		/// <summary>
		/// Returns null when the text is valid, otherwise a localized message for non-integer text,
		/// a number below 1, or a number above the page count (that message is formatted with the
		/// count).
		/// </summary>
		private string ValidatePageIndexText()
			{
			if (!int.TryParse(PageIndexText, out var index))
				return ResourceHelper.Get<PageNavigationHyperRefAction>(nameof(Resources.InvalidPageNumber));
			if (index < 1)
				return ResourceHelper.Get<PageNavigationHyperRefAction>(nameof(Resources.PageNumberTooLow));
			if (index > Report.Pages.Count)
				return ResourceHelper.Format<PageNavigationHyperRefAction>(nameof(Resources.PageNumberTooHigh), Report.Pages.Count);
			return null;
			}

		#endregion



		#region Command Handling

		/// <summary>
		/// Replaces the filter delegate; assigning Filter makes the view re-evaluate every entry,
		/// which is how new search text takes effect, and items that are not entries are hidden.
		/// </summary>
		private void UpdatePageFilter()
			{
				_PageEntriesFilter = item => item is PageEntryViewModel viewModel && IsVisiblePage(viewModel);
			PageEntriesItemsView.Filter = _PageEntriesFilter;
			}

		/// <summary>
		/// Stores both the ID and the index of the clicked page, and writes the text field directly
		/// so the setter's validation and model update are skipped. Exactly one entry is left
		/// selected, and the two notifications refresh the description and the text box.
		/// </summary>
		private void ExecuteSelectPage(PageEntryViewModel entry)
			{
			Model.PageID = entry.Model.ID;
			Model.PageIndex = entry.Model.PageIndex;
			_PageIndexText = (entry.Model.PageIndex + 1).ToString(CultureInfo.CurrentCulture);
			entry.IsSelected = true;
			foreach (var page in _PageEntries.Where(p => p != entry))
				page.IsSelected = false;
			RaisePropertyChanged("SpecificPageText");
			RaisePropertyChanged("PageIndexText");
			}

		/// <summary>
		/// Loads a favorite from a file the user picks; any load error is shown in an error dialog
		/// and leaves Model.Favorite unchanged.
		/// </summary>
		private void ExecuteSelectFavoriteFromFile()
			{
			var openFileDialog = new OpenFileDialog
				{
				Title = ResourceHelper.Get<ReportNavigationHyperRefAction>(nameof(Resources.OpenFavorite)),
				Filter = ResourceHelper.Get<ReportNavigationHyperRefAction>(nameof(Resources.FavoriteFilter)),
				};
			// ShowDialog returns a nullable bool, so only an explicit true counts as confirmation.
			if (openFileDialog.ShowDialog() == true)
				{
				try
					{
					var favorite = SearchCriteriaFavorite.Load(openFileDialog.FileName, Report?.InspectionPlanService);
					Model.Favorite = favorite;
					RaisePropertyChanged(nameof(Favorite));
					}
				catch (Exception ex)
					{
					Messenger.Send(new DialogMessage(ex.Message) { Icon = System.Windows.MessageBoxImage.Error });
					}
				}
			}

		private void ExecuteSelectFavorite(QdbSearchCriteriaFavoriteViewModel favorite)
			{
			Favorite = favorite;
			}

		#endregion

		/// <summary>
		/// A Report change only re-announces PageEntries; the array itself is rebuilt only in
		/// InitializePageEntries.
		/// </summary>
		private void PageNavigationHyperRefActionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
			if (e.PropertyName == nameof(Report))
				{
				RaisePropertyChanged(nameof(PageEntries));
			}
		}



		#region IDataErrorInfo

		/// <summary>
		/// Only PageIndexText is validated; every other property reports no error, and Error is
		/// always null.
		/// </summary>
		public string this[string columnName]
			{
			get
				{
				switch (columnName)
					{
					case "PageIndexText":
						return ValidatePageIndexText();
					}
				return null;
				}
			}

		public string Error => null;

		#endregion



		#region Nested type: PageEntryViewModel

		/// <summary>
		/// List entry that wraps a Page. Name is fixed at construction as the 1-based number plus
		/// the localized description if there is one, e.g. "4 - Overview" for PageIndex 3, and
		/// IsSelected notifies so the list can highlight the chosen page.
		/// </summary>
		public class PageEntryViewModel : ViewModelBase<Page>
			{
			private bool _IsSelected;



			public PageEntryViewModel(Page page, ICommand command, bool isSelected) : base(page)
				{
				Command = command;
				IsSelected = isSelected;

				Name = (page.PageIndex + 1).ToString(CultureInfo.CurrentCulture);
				if (!string.IsNullOrEmpty(page.GetLocalizedPageDescription()))
					Name += " - " + page.GetLocalizedPageDescription();
				}



			public ICommand Command { get; }
			public string Name { get; }

			public bool IsSelected
				{
				get => _IsSelected;
				set => Set(ref _IsSelected, value);
				}
			}

		#endregion
	}
}
