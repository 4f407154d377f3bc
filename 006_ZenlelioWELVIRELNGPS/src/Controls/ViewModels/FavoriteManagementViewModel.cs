/*
 * Shows the favorite search criteria held by an IFavoriteManager model as a list that can be
 * filtered by name and reordered. From it the user can create, load, remove, import and export
 * favorites. Favorites follows the model's order. Each add or remove on the model is followed by
 * Refresh, which rebuilds Favorites and reassigns FavoritesView. Reordering (move up, move down,
 * drag-and-drop) works the other way round: it moves items in Favorites, then clears the model and
 * refills it in that order. Dialogs, file pickers and error texts are sent through the messenger.
 * A connection change on the inspection plan service triggers Refresh until Dispose is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using GongSolutions.Wpf.DragDrop;

using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class FavoriteManagementViewModel : ViewModelBase<IFavoriteManager>, IDropTarget, IDisposable
	{
		public ObservableCollection<QdbSearchCriteriaFavoriteViewModel> Favorites { get; } = new ObservableCollection<QdbSearchCriteriaFavoriteViewModel>();

		private readonly IPageSelectionService _PageSelectionService;
		private readonly IInspectionPlanService _InspectionPlanService;
		private readonly ISearchCriteriaManager _SearchCriteriaManager;

		/// <summary>
		/// When true, AcceptCommand stays disabled until a favorite is selected.
		/// </summary>
		private readonly bool _Select;

		public FavoriteManagementViewModel(IFavoriteManager model, IPageSelectionService pageSelectionService, IInspectionPlanService inspectionPlanService, ISearchCriteriaManager searchCriteriaManager, bool isReadOnly, bool select = false)
			: base(model)
		{
			this.IsReadOnly = isReadOnly;

			this._PageSelectionService = pageSelectionService ?? throw new ArgumentNullException(nameof(pageSelectionService));
			this._InspectionPlanService = inspectionPlanService;
			this._SearchCriteriaManager = searchCriteriaManager;
			this._Select = select;

			// The event is looked up by name. ObserveOnDispatcher runs Refresh on the dispatcher,
			// so the bound collection is changed on that thread.
			this._Subscription = global::System.Reactive.Linq.Observable.FromEventPattern(this._InspectionPlanService, "ConnectionStateChanged")
				.ObserveOnDispatcher()
				.Subscribe(e => this.Refresh());

			// Fills Favorites and FavoritesView before any binding reads them.
			this.Refresh();
		}

		/// <summary>
		/// Each getter call returns a new RelayCommand instance.
		/// </summary>
		public ICommand CreateFavoriteCommand
		{
			get
			{
				return new RelayCommand(() => this.CreateFavorite(), () => !this.IsReadOnly);
			}
		}

		public ICommand GenerateFavoriteCommand
		{
			get
			{
				// Skips the name dialog and uses the name that FavoriteCreateViewModel already
				// holds.
				return new RelayCommand(() => this.CreateFavorite(false), () => !this.IsReadOnly);
			}
		}

		public ICommand ManageFavoritesCommand
		{
			get
			{
				return new RelayCommand(this.ManageFavorites, () => !this.IsReadOnly);
			}
		}

		public ICommand LoadFavoriteCommand
		{
			get
			{
				return new RelayCommand<QdbSearchCriteriaFavoriteViewModel>(this.LoadFavorite);
			}
		}

		public ICommand ExportFavoriteCommand
		{
			get
			{
				return new RelayCommand<QdbSearchCriteriaFavoriteViewModel>(this.ExportFavorite, favorite => favorite != null);
			}
		}

		public ICommand ImportFavoriteCommand
		{
			get
			{
				return new RelayCommand(this.ImportFavorite, () => !this.IsReadOnly);
			}
		}

		public ICommand RemoveFavoriteCommand
		{
			get
			{
				return new RelayCommand<QdbSearchCriteriaFavoriteViewModel>(this.RemoveFavorite, favorite => !this.IsReadOnly && favorite != null);
			}
		}

		public ICommand MoveFavoriteUpCommand
		{
			get
			{
				// Compares by reference, so the first item of the unfiltered list cannot move up;
				// MoveFavoriteDown mirrors this for the last item.
				return new RelayCommand<QdbSearchCriteriaFavoriteViewModel>(this.MoveFavoriteUp, favorite => !this.IsReadOnly && favorite != null && favorite != this.Favorites.FirstOrDefault());
			}
		}

		public ICommand MoveFavoriteDownCommand
		{
			get
			{
				return new RelayCommand<QdbSearchCriteriaFavoriteViewModel>(this.MoveFavoriteDown, favorite => !this.IsReadOnly && favorite != null && favorite != this.Favorites.LastOrDefault());
			}
		}

		public ICommand AcceptCommand
		{
			get
			{
				return new RelayCommand(this.Accept, () => !this._Select || this.SelectedFavorite != null);
			}
		}

		public bool IsReadOnly { get; }

		public IMessenger Messenger => this.MessengerInstance;

		/// <summary>
		/// True only when a non-empty filter hides every item of a non-empty list. With 3 favorites
		/// and a filter matching none it is true; with no favorites at all it stays false.
		/// </summary>
		public bool FilteredEmpty => this.FavoritesView != null && !string.IsNullOrEmpty(this.Filter) && this.FavoritesView.IsEmpty && this.Favorites.Count > 0;

		private string _Filter;
		public string Filter
		{
			get
			{
				return this._Filter;
			}
			set
			{
				// Set returns true only on a real change. The predicate reads Filter each time it
				// runs, so a view refresh is enough to apply the new text.
				if (this.Set(ref this._Filter, value))
				{
					this.FavoritesView?.Refresh();
					this.RaisePropertyChanged(nameof(this.FilteredEmpty));
				}
			}
		}

		private ICollectionView _FavoritesView;
		public ICollectionView FavoritesView
		{
			get
			{
				return this._FavoritesView;
			}
			private set
			{
				// Only a different view instance gets the predicate installed.
				if (this.Set(ref this._FavoritesView, value))
				{
					this.RefreshFavoritesView();
				}
			}
		}

		public int FavoritesCount => this.Favorites.Count;

		private QdbSearchCriteriaFavoriteViewModel _SelectedFavorite;
		public QdbSearchCriteriaFavoriteViewModel SelectedFavorite
		{
			get
			{
				return this._SelectedFavorite;
			}
			set
			{
				this.Set(ref this._SelectedFavorite, value);
			}
		}

		private void RefreshFavoritesView()
		{
			var favoritesView = this.FavoritesView;
			if (favoritesView == null)
			{
				return;
			}

			var culture = CultureInfo.CurrentUICulture;

			favoritesView.Filter = item =>
			{
				// Case-insensitive substring match; a null filter shows everything. For example,
				// name "Weekly Report" with filter "report" gives index 7, so the item is shown.
				return item is QdbSearchCriteriaFavoriteViewModel favorite &&
					   (this.Filter == null || culture.CompareInfo.IndexOf(favorite.Name, this.Filter, CompareOptions.OrdinalIgnoreCase) >= 0);
			};
		}

		#region Command Methods

		/// <summary>
		/// With input true, a dialog shows the existing names and the criteria text, and the
		/// favorite is created only on a true result. With false, the name held by the view model
		/// is used directly.
		/// </summary>
		private void CreateFavorite(bool input = true)
		{
			var criteria = this._SearchCriteriaManager.GetBaseSearchCriteria(this._PageSelectionService.SelectedPage);
			// This text, built with flag true, is only shown in the dialog; the stored form is
			// built again with flag false in CreateFavorite(string).
			var criteriaConverter = new QdbSelectionTypeConverter(this._InspectionPlanService, true);

			var criteriaAsString = criteriaConverter.ConvertToString(criteria);

			var names = this.Model.GetFavorites().Select(f => f.Name);
			var viewmodel = new FavoriteCreateViewModel(names, criteriaAsString);

			if (input)
			{
				var message = new RequestViewMessage(viewmodel, result =>
				{
					// The result is a nullable bool, so only an explicit true creates the
					// favorite.
					if (result == true)
					{
						this.CreateFavorite(viewmodel.Name);
					}
				}, true);

				this.MessengerInstance.Send(message);
			}
			else
			{
				this.CreateFavorite(viewmodel.Name);
			}
		}

		private void CreateFavorite(string name)
		{
			// Reads the selected page's criteria again when the favorite is created.
			var baseSearchCriteria = this._SearchCriteriaManager.GetBaseSearchCriteria(this._PageSelectionService.SelectedPage);
			var criteriaConverter = new QdbSelectionTypeConverter(this._InspectionPlanService, false);

			var serializedSearchCriteria = criteriaConverter.ConvertToString(baseSearchCriteria);

			var searchCriterion = this._SearchCriteriaManager.GetSearchCriterion(this._PageSelectionService.SelectedPage);
			var favorite = SearchCriteriaFavorite.Create(name, serializedSearchCriteria, searchCriterion);

			this.Model.Add(favorite);
			this.Refresh();

			// Refresh replaced every wrapper, so the new one is found by Model reference; the old
			// selection is kept if none matches.
			this.SelectedFavorite = this.Favorites.FirstOrDefault(f => f.Model == favorite) ?? this.SelectedFavorite;
			this.Messenger.Send(new RequestFocusMessage("Name"));
		}

		private void ManageFavorites()
		{
			// Opens a second manager on the same model. Refresh afterwards reloads the list from
			// that shared model.
			var viewmodel = new FavoriteManagementViewModel(this.Model, this._PageSelectionService, this._InspectionPlanService, this._SearchCriteriaManager, this.IsReadOnly);
			this.MessengerInstance.RequestView(viewmodel, true, false);
			this.Refresh();
		}

		private void LoadFavorite(QdbSearchCriteriaFavoriteViewModel favorite)
		{
			// favorite must not be null: this command has no CanExecute check.
			var searchCriteriaFavoriteContext = favorite.Model.FavoriteContext;
			var searchCriterion = searchCriteriaFavoriteContext.ToSearchCriterion();

			this._SearchCriteriaManager.SetSearchCriterion(this._PageSelectionService.SelectedPage, searchCriterion);
		}

		private void RemoveFavorite(QdbSearchCriteriaFavoriteViewModel favorite)
		{
			this.Model.Remove(favorite.Model);
			this.Refresh();

			// Selects the last remaining favorite, or null once the list is empty.
			this.SelectedFavorite = this.Favorites.LastOrDefault();
			this.Messenger.Send(new RequestFocusMessage("Name"));
		}

		private void ExportFavorite(QdbSearchCriteriaFavoriteViewModel favorite)
		{
			var queryFileDescription = ResourceHelper.Get<FavoriteManagementViewModel>("MselDescription");

			var message = new SaveFileDialogMessage((result, file) =>
			{
				if (result != true)
				{
					return;
				}

				try
				{
					// FileMode.Create overwrites an existing file. Failures are reported in a
					// dialog with the innermost exception's message.
					using (var stream = new FileStream(file, FileMode.Create))
					{
						favorite.Model.Save(stream);
					}
				}
				catch (Exception e)
				{
					var dialog = new DialogMessage(ResourceHelper.Format(typeof(QdbResources), "ExportConnectionFailedText", file, e.GetBaseException().Message));
					this.Messenger.Send(dialog);
				}
			})
			{
				Filters = new[]
				{
					new FileExtensionFilter(queryFileDescription, ".msel", true)
				},
				FileName = favorite.Name + ".msel"
			};

			this.Messenger.Send(message);
		}

		private void ImportFavorite()
		{
			var queryFileDescription = ResourceHelper.Get<FavoriteManagementViewModel>("MselDescription");

			var message = new OpenFileDialogMessage((result, files) =>
			{
				if (result != true)
				{
					return;
				}

				// Each file is imported on its own, so one failure shows a dialog and the rest
				// still load.
				foreach (var file in files)
				{
					this.ImportFavorite(file);
				}
			})
			{
				MultiSelect = true,
				Filters = new[]
				{
					new FileExtensionFilter(queryFileDescription, ".msel", true)
				},
				EnsureFileExists = true,
				EnsurePathExists = true
			};

			this.Messenger.Send(message);
		}

		#endregion

		/// <summary>
		/// Refresh runs only after a successful load and add.
		/// </summary>
		public void ImportFavorite(string file)
		{
			try
			{
				var searchCriteriaFavorite = SearchCriteriaFavorite.Load(file, this._InspectionPlanService);
				this.Model.Add(searchCriteriaFavorite);
				this.Refresh();
			}
			catch (Exception e)
			{
				var dialog = new DialogMessage(ResourceHelper.Format(typeof(QdbResources), "ImportConnectionFailedText", file, e.GetBaseException().Message));
				this.Messenger.Send(dialog);
			}
		}

		public void MoveFavoriteUp(QdbSearchCriteriaFavoriteViewModel favorite)
		{
			var index = this.Favorites.IndexOf(favorite);
			// Covers both the first item (0) and an unknown one (-1).
			if (index < 1)
			{
				return;
			}

			this.Favorites.Move(index, index - 1);

			// The model is rebuilt from the new order without Refresh, so the wrappers and the
			// selection stay in place.
			this.Model.Clear();
			this.Model.AddRange(this.Favorites.Select(f => f.Model));
		}

		public void MoveFavoriteDown(QdbSearchCriteriaFavoriteViewModel favorite)
		{
			var index = this.Favorites.IndexOf(favorite);
			// Returns for the last item and for an unknown one (-1).
			if (index < 0 || index > this.Favorites.Count - 2)
			{
				return;
			}

			this.Favorites.Move(index, index + 1);

			this.Model.Clear();
			this.Model.AddRange(this.Favorites.Select(f => f.Model));
		}

		private void Refresh()
		{
			this.Favorites.Clear();

			foreach (var searchCriteria in this.Model.GetFavorites())
			{
				this.Favorites.Add(new QdbSearchCriteriaFavoriteViewModel(searchCriteria));
			}

			// Reassigning the view lets its setter install the filter.
			this.FavoritesView = CollectionViewSource.GetDefaultView(this.Favorites);
		}

		#region Command Methods

		private void Accept()
		{
			this.Messenger.Send(new CloseViewMessage(true));
		}

		/// <summary>
		/// index is the insert slot counted before removal. An item coming from above shifts later
		/// slots down by one, hence the decrement, and the post-increment places the next item
		/// after this one. For example, [A,B,C,D] with A dropped at slot 3: oldIndex 0 &lt; 3 gives
		/// index 2, Move(0,2) gives [B,C,A,D], and index becomes 3.
		/// </summary>
		private void MoveItem(QdbSearchCriteriaFavoriteViewModel item, ref int index)
		{
			var oldIndex = this.Favorites.IndexOf(item);
			if (oldIndex < index)
			{
				index--;
			}

			this.Favorites.Move(oldIndex, index++);
		}

		#endregion

		#region IDisposable Support

		/// <summary>
		/// Holds the connection-change subscription; Dispose ends it.
		/// </summary>
		private readonly IDisposable _Subscription;

		public void Dispose()
		{
			this._Subscription.Dispose();
		}

		public void DragOver(IDropInfo dropInfo)
		{
			// Offers Copy when at least one dropped file has the extension .msel in any case. A
			// drag of favorites then overrides this with Move and an insert marker.
			var files = (dropInfo.Data as DataObject)?.GetFileDropList();
			if (files?.Count > 0)
			{
				foreach (var file in files)
				{
					var extension = Path.GetExtension(file);
					// A null or different extension skips the file.
					if (extension?.Equals(".msel", StringComparison.OrdinalIgnoreCase) != true)
					{
						continue;
					}

					dropInfo.Effects = DragDropEffects.Copy;
					break;
				}
			}

			if (dropInfo.DragInfo?.SourceItems?.OfType<QdbSearchCriteriaFavoriteViewModel>().Any() == true)
			{
				dropInfo.Effects = DragDropEffects.Move;
				dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
			}
		}

		public void Drop(IDropInfo dropInfo)
		{
			// Imports each .msel file through ImportFavorite(string); other files are ignored.
			var files = (dropInfo.Data as DataObject)?.GetFileDropList();
			if (files?.Count > 0)
			{
				foreach (var file in files)
				{
					var extension = Path.GetExtension(file);
					if (extension?.Equals(".msel", StringComparison.OrdinalIgnoreCase) != true)
					{
						continue;
					}

					this.ImportFavorite(file);
				}
			}

			var insertIndex = dropInfo.InsertIndex;
			// Moves the dragged favorites to the insert slot in their source order, then writes
			// the new order back to the model.
			if (dropInfo.DragInfo?.SourceItems is IEnumerable sourceCollection)
			{
				var items = sourceCollection.Cast<QdbSearchCriteriaFavoriteViewModel>().ToList();
				foreach (var item in items)
				{
					this.MoveItem(item, ref insertIndex);
				}

				this.Model.Clear();
				this.Model.AddRange(this.Favorites.Select(f => f.Model));
			}
		}

		#endregion
	}
}
