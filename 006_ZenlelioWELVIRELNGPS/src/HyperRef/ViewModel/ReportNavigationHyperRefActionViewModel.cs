/*
 * Edits a report-navigation action: the target report path, a 1-based page number, page filter
 * strings, favorite search criteria and several flags, each written to the model with change
 * notification. Page keeps its own 1-based copy in _PageIndex; OnInitialize seeds it from the
 * model, and the setter writes the value minus one back. ReportPath drives DisplayReportPath,
 * which evaluates variables against the owner element, and IsSameReport, which compares that path
 * with the current report's file name. Favorites come from the current report's favorite manager
 * or from a file.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.Properties;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using ICommand = System.Windows.Input.ICommand;

#endregion

namespace Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel
{
	using Resources = Zenlelio.WELVIREL.NGPS.Properties.Resources;

	public sealed class ReportNavigationHyperRefActionViewModel : HyperRefActionViewModel<ReportNavigationHyperRefAction>
	{
		/// <summary>
		/// Holds the 1-based page number shown to the user, one above Model.PageIndex; it stays 0
		/// until OnInitialize sets it.
		/// </summary>
		private int _PageIndex;



		#region ICommands

		/// <summary>
		/// Each read of these properties builds a new RelayCommand.
		/// </summary>
		public ICommand SelectReportCommand => new RelayCommand(ExecuteSelectReport);
		public ICommand SelectFavoriteFromFileCommand => new RelayCommand(ExecuteSelectFavoriteFromFile);
		public ICommand SelectFavoriteCommand => new RelayCommand<QdbSearchCriteriaFavoriteViewModel>(ExecuteSelectFavorite);

		#endregion

		public ObservableCollection<QdbSearchCriteriaFavoriteViewModel> Favorites { get; } = new ObservableCollection<QdbSearchCriteriaFavoriteViewModel>();

		public bool NewMonitorInstance
			{
			get { return Model.NewMonitorInstance; }
			set
				{
				if (Model.NewMonitorInstance != value)
					{
					Model.NewMonitorInstance = value;
					RaisePropertyChanged(nameof(NewMonitorInstance));
					}
				}
			}

		/// <summary>
		/// Setting 5 stores 5 here and 4 in Model.PageIndex; the value is not checked against the
		/// target report's page count.
		/// </summary>
		public int Page
		{
			get { return _PageIndex; }
			set
			{
				if (_PageIndex != value)
				{
					_PageIndex = value;
					Model.PageIndex = value - 1;
					RaisePropertyChanged(nameof(Page));
				}

			}
		}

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
		/// setting true always picks Element.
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
		/// A path change also notifies IsSameReport and DisplayReportPath, because both are derived
		/// from the path.
		/// </summary>
		public string ReportPath
		{
			get { return Model.ReportPath; }
			set
			{
				if (Model.ReportPath != value)
				{
					Model.ReportPath = value;
					RaisePropertyChanged(nameof(IsSameReport));
					RaisePropertyChanged(nameof(DisplayReportPath));
					RaisePropertyChanged(nameof(ReportPath));
				}
			}
		}

		/// <summary>
		/// True only when a current report with a file name exists and IsPathEqual matches it
		/// against the evaluated path; a null evaluated path is compared as the empty string.
		/// </summary>
		public bool IsSameReport => Report?.FileName?.IsPathEqual(DisplayReportPath ?? string.Empty) == true;

		public string DisplayReportPath => Model.EvaluateVariableExpression(OwnerElement, ReportPath);

		/// <summary>
		/// The getter wraps Model.Favorite in a new view model on every read; the setter compares
		/// the underlying models by reference.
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

		/// <summary>
		/// The filter lists round-trip through the string form from PageFilterSettings; unlike the
		/// flag setters, these setters always write and notify, even for unchanged text.
		/// </summary>
		public string PageFilterGroups
			{
			get { return PageFilterSettings.FilterToString(Model.PageFilterGroups); }
			set
				{
				Model.PageFilterGroups = PageFilterSettings.StringToFilter(value);
				RaisePropertyChanged(nameof(PageFilterGroups));
				}
			}

		public string PageFilterNames
			{
			get { return PageFilterSettings.FilterToString(Model.PageFilterNames); }
			set
				{
				Model.PageFilterNames = PageFilterSettings.StringToFilter(value);
				RaisePropertyChanged(nameof(PageFilterNames));
				}
			}

		public string PageFilterKeywords
			{
			get { return PageFilterSettings.FilterToString(Model.PageFilterKeywords); }
			set
				{
				Model.PageFilterKeywords = PageFilterSettings.StringToFilter(value);
				RaisePropertyChanged(nameof(PageFilterKeywords));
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



		#region Commands

		/// <summary>
		/// Model.PageIndex is clamped before the 1-based Page is derived from it, so -1 becomes 0
		/// and Page shows 1.
		/// </summary>
		protected override void OnInitialize()
			{
			base.OnInitialize();

			// Catch negative indices
			Model.PageIndex = Math.Max(Model.PageIndex, 0);
			_PageIndex = Model.PageIndex + 1;

			PopulateFavorites();
			}


		/// <summary>
		/// Opens the dialog preset to the current path and stores the chosen file through
		/// ReportPath, so the derived properties are notified; cancelling leaves the path
		/// unchanged.
		/// </summary>
		private void ExecuteSelectReport()
			{
			var openFileDialog = new OpenFileDialog
				{
				Title = ResourceHelper.Get<ReportNavigationHyperRefAction>(nameof(Resources.OpenReport)),
				Filter = ResourceHelper.Get<ReportNavigationHyperRefAction>(nameof(Resources.ReportFilter)),
				FileName = ReportPath,
				};
			if (openFileDialog.ShowDialog() == true)
				ReportPath = openFileDialog.FileName;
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

		/// <summary>
		/// With no report, or when GetFavorites returns null, Favorites stays empty after the
		/// Clear.
		/// </summary>
		private void PopulateFavorites()
			{
			Favorites.Clear();

			var favorites = Report?.DataProvider.FavoriteManager.GetFavorites();
			if (favorites != null)
				{
				foreach (var favorite in favorites)
					{
					Favorites.Add(new QdbSearchCriteriaFavoriteViewModel(favorite));
					}
				}
			}

		#endregion
		}
	}
