using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>
	/// The data side of one report: the inspection plan and its connection, the search criteria,
	/// the measurements and the services built on them. Created by DataProviderFactory.
	/// </summary>
	public class DataProvider : INotifyPropertyChanged
	{
		#region Fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(DataProvider));

		private readonly IDatabaseFileHandling _DatabaseFileHandling;
		private readonly IRawDataAssetProvider[] _AssetProviders;
		private readonly MeasurementRepository _MeasurementRepository;
		private readonly DataProviderInspectionPlanService _InspectionPlanService;

		private bool _UserCanChangePrimaryMeasurementKey;
		private ushort? _LayoutElementsAttributeKey;

		#endregion

		#region Constructors

		public DataProvider(
			Report report,
			IDatabaseFileHandling databaseFileHandling,
			IQualityDatabaseFactory qualityDatabaseFactory,
			ISettingsService settingsService,
			IRawDataAssetProvider[] assetProviders,
			IDataBindingService dataBindingService,
			IMeasurementService measurementService,
			IEditMeasurementService editMeasurementService,
			ISearchCriteriaManager searchCriteriaManager,
			MeasurementRepository measurementRepository,
			IMeasurementStore measurementStore,
			IPlotDataService plotDataService,
			ICategorySelectionService categorySelectionService,
			DataProviderInspectionPlanService inspectionPlanService,
			IElementInvalidationService elementInvalidationService,
			IRawDataService rawDataService,
			FavoriteManager favoriteManager,
			IDataBindingRepairer dataBindingRepairer,
			QdbSelectionControlSettings selectionControlSettings)
		{
			Report = report ?? throw new ArgumentNullException(nameof(report));
			_DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
			_AssetProviders = assetProviders ?? new IRawDataAssetProvider[0];
			_MeasurementRepository = measurementRepository ?? throw new ArgumentNullException(nameof(measurementRepository));
			_InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
			SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
			DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
			MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
			SearchCriteriaManager = searchCriteriaManager ?? throw new ArgumentNullException(nameof(searchCriteriaManager));
			RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
			FavoriteManager = favoriteManager ?? throw new ArgumentNullException(nameof(favoriteManager));
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised when Initialize has connected, or tried to connect, the inspection plan.
		/// </summary>
		public event EventHandler Initialized;

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		public Report Report { get; }

		public IInspectionPlanService InspectionPlanService => _InspectionPlanService;

		public ISettingsService SettingsService { get; }

		public IDataBindingService DataBindingService { get; }

		public IMeasurementService MeasurementService { get; }

		public ISearchCriteriaManager SearchCriteriaManager { get; }

		public IRawDataService RawDataService { get; }

		public FavoriteManager FavoriteManager { get; }

		/// <summary>
		/// The user the current connection is authenticated as; null while it is not known.
		/// </summary>
		public string AuthenticatedUser { get; private set; }

		public bool UserCanChangePrimaryMeasurementKey
		{
			get => _UserCanChangePrimaryMeasurementKey;
			set
			{
				if (_UserCanChangePrimaryMeasurementKey == value)
					return;

				_UserCanChangePrimaryMeasurementKey = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The measurement attribute that decides the layout of the elements, or null.
		/// </summary>
		public ushort? LayoutElementsAttributeKey
		{
			get => _LayoutElementsAttributeKey;
			set
			{
				if (_LayoutElementsAttributeKey == value)
					return;

				_LayoutElementsAttributeKey = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Connects the inspection plan to <paramref name="connection"/>, or to the connection the
		/// report was saved with. A database that needs an upgrade is migrated when the callback
		/// agrees. A failed connection leaves the plan offline.
		/// </summary>
		public void Initialize(DatabaseConnection connection, UpgradeRequiredCallback upgradeRequiredCallback, ILoginRequestHandler loginRequestHandler)
		{
			Initialize(connection, null, upgradeRequiredCallback, loginRequestHandler, false);
		}

		/// <summary>
		/// As above; with <paramref name="notifyErrors"/>, a failed connection is also reported to
		/// <paramref name="notifier"/>, so the caller can offer to reconnect. (for
		/// DataProviderConnectionViewModel)
		/// </summary>
		public void Initialize(DatabaseConnection connection, Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.INotifier notifier, UpgradeRequiredCallback upgradeRequiredCallback, ILoginRequestHandler loginRequestHandler, bool notifyErrors)
		{
			connection = connection ?? _InspectionPlanService.BaseModel.Connection;

			try
			{
				if (connection != null)
				{
					UpgradeHandler.HandleUpgradeFor(
						() => _InspectionPlanService.BaseModel.Connect(connection, loginRequestHandler),
						connection,
						_DatabaseFileHandling,
						upgradeRequiredCallback);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Unable to connect the inspection plan of the report: " + ex.Message, ex);
				if (notifyErrors)
					notifier?.Error(ex, ex.Message);
			}

			var model = _InspectionPlanService.BaseModel;
			AuthenticatedUser = _InspectionPlanService.IsConnected ? VersionInfoCommentGenerator.GetUsername(model.Connection, model.ServiceInformation?.SecurityEnabled ?? false) : null;
			OnPropertyChanged(nameof(AuthenticatedUser));
			Initialized?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The bound entities of every page, one entry per measurement layer used on it.
		/// </summary>
		public IDictionary<SearchCriteriaSelector, PageDataBindingInformation> GetDataBindingInformationForPages(IEnumerable<Page> pages, RequestDataMode requestDataMode)
		{
			var result = new Dictionary<SearchCriteriaSelector, PageDataBindingInformation>();

			foreach (var page in pages.Where(p => p != null && !p.IsDisposed).Select(p => p.GetBasePage()).Distinct())
			{
				var layers = page.FindAll<Element.Element>(true)
					.Append<Element.Element>(page.PageRoot)
					.Select(element => SearchCriteriaSelector.Create(page, element).AmsID)
					.Distinct();

				foreach (var layer in layers)
				{
					var selector = SearchCriteriaSelector.Create(page, layer);
					if (!result.ContainsKey(selector))
						result.Add(selector, page.GetPageDataBindingInformationForSpecificLayer(requestDataMode, layer, false));
				}
			}

			return result;
		}

		/// <summary>
		/// Fetches the measurements and raw data assets the pages need for the given step. Without
		/// a connected inspection plan only the assets are updated.
		/// </summary>
		internal void UpdateData(Page[] pages, RequestDataMode requestDataMode, CancellationToken cancellationToken)
		{
			if (_InspectionPlanService.IsConnected && _InspectionPlanService.Connection != null)
			{
				var table = (IReadOnlyDictionary<SearchCriteriaSelector, PageDataBindingInformation>)GetDataBindingInformationForPages(pages, requestDataMode);
				if (requestDataMode == RequestDataMode.Prepare)
					_MeasurementRepository.PrepareMeasurementData(table, cancellationToken);
				else
					_MeasurementRepository.UpdateMeasurementData(table, cancellationToken);
			}

			foreach (var page in pages)
			{
				if (cancellationToken.IsCancellationRequested)
					return;

				foreach (var assetProvider in _AssetProviders)
					assetProvider.Update(page, requestDataMode);
			}
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
