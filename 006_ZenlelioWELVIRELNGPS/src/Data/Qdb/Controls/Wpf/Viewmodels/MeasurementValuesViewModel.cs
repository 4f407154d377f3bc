/*
 * Shows, edits, exports and deletes the characteristic values of a set of measurements in a WPF
 * grid. It runs in two modes: a live mode that fetches the given measurements from the data
 * service in batches, and a read-only import preview that displays measurements passed in
 * directly. UpdateData is the central refresh path. On a background task it loads the
 * measurements, inserts formula-based calculated values and builds one row record per measurement
 * and characteristic. The dispatcher then turns those records into row view models. Edits are
 * tracked per row and uploaded by SaveChanges, and each new row set triggers a raw data lookup
 * that feeds the form plot command.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Converters;
	using WellKnownAttributeKeys = Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownKeys.Value;

	/// <summary>
	/// Grid view model whose rows are MeasurementValueViewModel items, one per measurement and
	/// characteristic pair; filtering, grouping and sorting hooks come from the attribute item
	/// provider base class.
	/// </summary>
	public class MeasurementValuesViewModel : AttributeItemProviderViewModelBase<MeasurementValueViewModel>
	{
		/// <summary>
		/// SimpleMeasurement list of the live mode; it stays null in import preview, and UpdateData
		/// uses exactly that null check to decide whether to refetch from the server.
		/// </summary>
		private readonly IList<SimpleMeasurement> _Measurements;
		private readonly ILoginRequestHandler _LoginRequestHandler;
		/// <summary>
		/// Optional search condition copied into every fetch filter in GetData; only the live
		/// constructor sets it.
		/// </summary>
		private readonly GenericSearchCondition _AttributeCondition;
		/// <summary>
		/// True only for the preview constructor; it makes plan lookups go by characteristic path
		/// instead of Uuid and disables history resolution in CreateMeasurementValueData.
		/// </summary>
		private readonly bool _ImportPreviewMode;
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
		private readonly ISettingsService _SettingsService;

		private bool _IsRunning;

		private bool _GroupByMeasurement = true;
		private bool _GroupByCharacteristic;
		private bool _ShowUnmeasuredCharacteristics;

		private bool _UseHistory;
		private bool _CanUseHistory;

		/// <summary>
		/// Characteristics found to be calculated while rows are built, compared with
		/// InspectionPlanBaseComparer rather than default equality. FillTable reads it to flag
		/// calculated rows, SaveChanges to strip their measured value, and ExecuteDeleteValues to
		/// drop them before upload.
		/// </summary>
		private readonly HashSet<DataCharacteristic> _CalculatedDataCharacteristics = new HashSet<DataCharacteristic>( InspectionPlanBaseComparer );
		/// <summary>
		/// Rows whose SyncState is Modified; IsModified mirrors whether this set is non-empty, and
		/// UpdateData clears it on every reload.
		/// </summary>
		private readonly HashSet<MeasurementValueViewModel> _ModifiedValues = new HashSet<MeasurementValueViewModel>();
		private bool _IsModified;
		private string _Error;
		/// <summary>
		/// Measurements currently displayed: filled by GetData in live mode or handed in by the
		/// preview constructor, then mutated in place by the calculated value step.
		/// </summary>
		private IList<DataMeasurement> _DataMeasurements;
		/// <summary>
		/// Subscription of the running load; UpdateData and Dispose dispose it so a superseded load
		/// can no longer call FillTable.
		/// </summary>
		private IDisposable _UpdateDataSubscription;
		/// <summary>
		/// Raw data entries that can be shown as form plots or images; a non-empty set enables
		/// OpenAllFormPlotsCommand.
		/// </summary>
		private readonly HashSet<RawDataInformation> _ViewData = new HashSet<RawDataInformation>();
		private bool _IsCheckingRawData;

		/// <summary>
		/// Shared setup for both public constructors: validates services, creates the lookup
		/// service from the model and wires the commands. Each command's CanExecute checks the
		/// connection and, for edits, that no load is running.
		/// </summary>
		private MeasurementValuesViewModel( AbstractInspectionPlanModel model, ISettingsService settingsService, ILoginRequestHandler loginRequestHandler )
			: base( model, Entity.Characteristic )
		{
			if( settingsService == null )
				throw new ArgumentNullException( nameof( settingsService ) );
			if( loginRequestHandler == null )
				throw new ArgumentNullException( nameof( loginRequestHandler ) );

			Activate();

			_InspectionPlanLookupService = LookupServiceAdapter.CreateLookupService( Model );

			_SettingsService = settingsService;
			_LoginRequestHandler = loginRequestHandler;
			Notifications = new NotificationCollection();

			TableViewModel = new AttributeTableViewModel( "MeasurementValuesDialog" );

			// Raw data editing also needs a RawDataModel on the plan model; without one the
			// command stays disabled.
			EditRawDataCommand = new RelayCommand<MeasurementValueViewModel>( ExecuteEditRawData, m => m != null && Model.IsConnected && Model.RawDataModel != null );
			SubmitChangesCommand = new RelayCommand( ExecuteApplyChanges, () => Model.IsConnected && !IsRunning && IsModified );
			RevertChangesCommand = new RelayCommand( RevertChanges, () => Model.IsConnected && !IsRunning && IsModified );
			CloseCommand = new RelayCommand<IClosingHandler>( ExecuteClose );
			// Deletion is offered only when at least one selected row actually holds a measured
			// value.
			DeleteValuesCommand = new RelayCommand( ExecuteDeleteValues, () => GetSelection()?.Any( i => i.IsMeasured ) == true && Model.IsConnected && !IsRunning );
			ExportValuesCommand = new RelayCommand( ExportValues, () => Model.IsConnected && !IsRunning );
			OpenAllFormPlotsCommand = new RelayCommand( ExecuteOpenAllFormPlots, () => Model.IsConnected && Model.RawDataModel != null && _ViewData.Count > 0 );

			// Installs the initial grouping, by measurement because _GroupByMeasurement starts
			// true.
			UpdateGroups();
		}

		/// <summary>
		/// Live mode: rows come from fetching the given measurements, values are editable, and the
		/// history option can be toggled when canUseHistory is true.
		/// </summary>
		public MeasurementValuesViewModel( AbstractInspectionPlanModel model, ISettingsService settingsService, IList<SimpleMeasurement> measurements, ILoginRequestHandler loginRequestHandler, GenericSearchCondition attributeCondition, bool canUseHistory )
			: this( model, settingsService, loginRequestHandler )
		{
			CanUseHistory = canUseHistory;
			IsReadOnly = false;
			_AttributeCondition = attributeCondition;
			_Measurements = measurements ?? throw new ArgumentNullException( nameof( measurements ) );

			// Forwards changes of IsCheckingRawData, which is set from async code, as a property
			// change raised on the dispatcher.
			Subscription.Add( this.ObserveProperty( () => IsCheckingRawData )
				.ObserveOnDispatcher()
				.Subscribe( o => RaisePropertyChanged( nameof( IsCheckingRawData ) ) ) );

			// Toggling UseHistory reloads the data after a 0.1 second throttle, so toggling twice
			// within 100 ms triggers only one reload with the last value.
			Subscription.Add( this.ObserveProperty( () => UseHistory )
				.Throttle( TimeSpan.FromSeconds( 0.1 ) )
				.ObserveOnDispatcher()
				.Subscribe( x => UpdateData() ) );

			// The connection check follows the subscriptions, so a disconnected model throws
			// before any columns or data load are started.
			if( !Model.IsConnected )
				throw new ArgumentException( "For now, this ViewModel has to be used with an initialized InspectionPlanModel." );

			UpdateColumns();
			UpdateData();
		}

		/// <summary>
		/// Import preview mode: the given measurements are displayed read-only, history is off, and
		/// plan entities are matched by path, so the measurements need not carry server Uuids.
		/// </summary>
		public MeasurementValuesViewModel( AbstractInspectionPlanModel model, ISettingsService settingsService, IList<DataMeasurement> measurements, ILoginRequestHandler loginRequestHandler )
			: this( model, settingsService, loginRequestHandler )
		{
			if( measurements == null )
				throw new ArgumentNullException( nameof( measurements ) );

			IsReadOnly = true;
			CanUseHistory = false;
			_ImportPreviewMode = true;

			if( !Model.IsConnected )
				throw new ArgumentException( "For now, this ViewModel has to be used with an initialized InspectionPlanModel." );

			UpdateColumns();
			// Must be assigned before UpdateData, because in this mode the background task only
			// reads _DataMeasurements and never fetches.
			_DataMeasurements = measurements;
			UpdateData();
		}

		public ICommand EditRawDataCommand { get; }
		public ICommand SubmitChangesCommand { get; }
		public ICommand RevertChangesCommand { get; }
		public ICommand CloseCommand { get; }
		public ICommand DeleteValuesCommand { get; }
		public ICommand ExportValuesCommand { get; }
		public ICommand OpenAllFormPlotsCommand { get; }

		public bool IsReadOnly { get; }

		public NotificationCollection Notifications { get; }

		public AttributeTableViewModel TableViewModel { get; }

		public TaskManagerViewModel TaskManager { get; } = new TaskManagerViewModel();


		/// <summary>
		/// True while a load is in progress; the commands' CanExecute predicates read it to block
		/// saving, reverting, deleting and exporting meanwhile.
		/// </summary>
		public bool IsRunning
		{
			get => _IsRunning;
			private set
			{
				Set( ref _IsRunning, value );
				RaisePropertyChanged( nameof( ExportValuesCommand ) );
			}
		}

		public bool IsCheckingRawData
		{
			get => _IsCheckingRawData;
			private set => Set( ref _IsCheckingRawData, value );
		}

		public bool IsModified
		{
			get { return _IsModified; }
			private set { Set( ref _IsModified, value ); }
		}

		public bool UseHistory
		{
			get { return _UseHistory; }
			set { Set( ref _UseHistory, value ); }
		}

		/// <summary>
		/// Turning this on reloads, because rows for unmeasured characteristics are only created
		/// during a load. Turning it off only refreshes the view, since Filter then hides the
		/// unmeasured rows that already exist.
		/// </summary>
		public bool ShowUnmeasuredCharacteristics
		{
			get { return _ShowUnmeasuredCharacteristics; }
			set
			{
				if( Set( ref _ShowUnmeasuredCharacteristics, value ) )
				{
					if( value )
					{
						UpdateData();
					}
					else
					{
						RefreshView();
					}
				}
			}
		}

		/// <summary>
		/// Set by the constructors; UpdateTable enables model history only when both this and
		/// UseHistory are true.
		/// </summary>
		public bool CanUseHistory
		{
			get { return _CanUseHistory; }
			private set { Set( ref _CanUseHistory, value ); }
		}

		public bool IsHistoryAvailable => !Zenlelio.WELVIREL.Globals.Features.PiWebFeatureSwitch.IsValidCmm();

		public string Error
		{
			get { return _Error; }
			private set { Set( ref _Error, value ); }
		}

		/// <summary>
		/// GroupByMeasurement and GroupByCharacteristic are kept mutually exclusive: setting one
		/// writes the inverse into the other's field, raises its change and rebuilds the grouping.
		/// </summary>
		public bool GroupByMeasurement
		{
			get { return _GroupByMeasurement; }
			set
			{
				if( Set( ref _GroupByMeasurement, value ) )
				{
					_GroupByCharacteristic = !value;
					RaisePropertyChanged( nameof( GroupByCharacteristic ) );

					UpdateGroups();
				}
			}
		}

		public bool GroupByCharacteristic
		{
			get { return _GroupByCharacteristic; }
			set
			{
				if( Set( ref _GroupByCharacteristic, value ) )
				{
					_GroupByMeasurement = !value;
					RaisePropertyChanged( nameof( GroupByMeasurement ) );

					UpdateGroups();
				}
			}
		}


		private const string MeasurementGroupName = "Measurement";
		private const string CharacteristicGroupName = "Characteristic";

		private const string ShowMeasurementAttributesOptionKey = "ShowMeasurementAttributes";

		/// <summary>
		/// Persisted per table in TableColumnSettings instead of a field; changing it rebuilds the
		/// columns so the read-only measurement attribute columns appear or disappear.
		/// </summary>
		public bool ShowMeasurementAttributes
		{
			get
			{
				return TableViewModel.TableColumnSettings.GetOption( TableViewModel.TableName, ShowMeasurementAttributesOptionKey );
			}
			set
			{
				var showMeasurementAttributes = ShowMeasurementAttributes;
				if( value == showMeasurementAttributes )
					return;

				TableViewModel.TableColumnSettings.SetOption( TableViewModel.TableName, ShowMeasurementAttributesOptionKey, value );
				UpdateColumns();
				RefreshView();
			}
		}

		private const string ShowCharacteristicAttributesOptionKey = "ShowCharacteristicAttributes";

		/// <summary>
		/// Same pattern as ShowMeasurementAttributes, for the characteristic attribute columns.
		/// </summary>
		public bool ShowCharacteristicAttributes
		{
			get
			{
				return TableViewModel.TableColumnSettings.GetOption( TableViewModel.TableName, ShowCharacteristicAttributesOptionKey );
			}
			set
			{
				var showCharacteristicAttributes = ShowCharacteristicAttributes;
				if( value == showCharacteristicAttributes )
					return;

				TableViewModel.TableColumnSettings.SetOption( TableViewModel.TableName, ShowCharacteristicAttributesOptionKey, value );
				UpdateColumns();
				RefreshView();
			}
		}

		/// <summary>
		/// Prefers the loaded measurements and falls back to the requested list; before the first
		/// live load finishes, _DataMeasurements is null, so requesting 3 measurements shows 3.
		/// </summary>
		public int MeasurementsCount => _DataMeasurements?.Count ?? _Measurements?.Count ?? 0;

		public string MeasurementsLabel => EntityHelper.GetLabel( Entity.Measurement, MeasurementsCount > 1 );

		/// <summary>
		/// Counts only rows that hold a value, so rows for unmeasured characteristics are not
		/// included.
		/// </summary>
		public int MeasurementValuesCount => Items?.Count( v => v.IsMeasured ) ?? 0;

		public string MeasurementValuesLabel => EntityHelper.GetLabel( Entity.Characteristic, MeasurementValuesCount > 1 );

		/// <summary>
		/// Computed on each access by analyzing the server's feature switch: source measurements
		/// only, or source plus aggregated measurements when the server supports aggregation.
		/// </summary>
		private AggregationMeasurementSelection AggregationMeasurementSelection
		{
			get
			{
				var aggregationMeasurementSelection = AggregationMeasurementSelection.OnlySource;

				var featureSwitch = FeatureSwitch.Analyze( Model.Connection, Model.QualityDatabaseFactory, _LoginRequestHandler );
				if( featureSwitch.IsMeasurementAggregationSupported )
				{
					aggregationMeasurementSelection = AggregationMeasurementSelection.OnlySource | AggregationMeasurementSelection.OnlyAggregated;
				}

				return aggregationMeasurementSelection;
			}
		}

		/// <summary>
		/// Opens the raw data editor for one value with add, save and save-as enabled. Once
		/// RequestView returns, the raw data of that value is queried again so its RawData and the
		/// form plot set reflect any change.
		/// </summary>
		private async void ExecuteEditRawData( MeasurementValueViewModel value )
		{
			if( Model.RawDataModel == null )
				return;

			var vm = new RawDataEditorViewModel(
				Model.RawDataModel,
				RawDataTargetEntity.CreateForValue( value.Measurement.Uuid, value.Characteristic.Uuid ),
				value.Name,
				Notifications,
				RawDataEditorModes.AddNewFile | RawDataEditorModes.Save | RawDataEditorModes.SaveAs );

			Messenger.RequestView( vm, true, false );

			await CheckForRawData( new[] { value } );
		}

		/// <summary>
		/// Refreshes the raw data state of the given rows. It first clears their old RawData and
		/// form plot entries, then asks the raw data service about all of them in one call and
		/// assigns each result to the row with the matching target.
		/// </summary>
		private async Task CheckForRawData( IReadOnlyCollection<MeasurementValueViewModel> items )
		{
			if( items == null || Model.RawDataModel == null )
				return;

			IsCheckingRawData = true;
			ClearData( items );

			// Maps each row's measurement and characteristic target to the row so results can be
			// matched back; the comparer decides when two targets count as the same.
			var dict = new Dictionary<RawDataTargetEntity, MeasurementValueViewModel>( new RawDataTargetEntityComparer() );
			foreach( var item in items )
				dict.AddValue( RawDataTargetEntity.CreateForValue( item.Measurement.Uuid, item.Characteristic.Uuid ), item );

			IEnumerable<RawDataInformation> results;
			try
			{
				results = await Model.RawDataModel.GetRawDataInfoAsync( dict.Keys.ToArray() );
			}
			catch( Exception ex )
			{
				Log.Error( "Unable to check raw data: " + ex.Message, ex );
				IsCheckingRawData = false;
				RaisePropertyChanged( nameof( OpenAllFormPlotsCommand ) );
				return;
			}

			foreach( var value in results )
			{
				var item = dict.GetValue( value.Target );

				if( item == null )
					continue;

				item.RawData = value;

				// Path.GetExtension returns null only for a null file name and an empty string
				// when there is no extension, so entries without a file name are skipped.
				var extension = Path.GetExtension( value.FileName );
				if( extension == null )
					continue;

				var ext = extension.Trim();
				var mimeType = value.MimeType == null ? string.Empty : value.MimeType;
				// An entry counts as viewable when the file is the form plot archive name, its
				// MIME type is the form plot type or starts with "image", or its extension is
				// .bmp, .png, .gif or .jpg, all compared case-insensitively.
				if( string.Equals( value.FileName, "formplotdata.zip", StringComparison.OrdinalIgnoreCase )
					|| mimeType == "application/x-zenlelio-piweb-formplot"
					|| mimeType.StartsWith( "image", StringComparison.OrdinalIgnoreCase )
					|| string.Equals( ext, ".bmp", StringComparison.OrdinalIgnoreCase )
					|| string.Equals( ext, ".png", StringComparison.OrdinalIgnoreCase )
					|| string.Equals( ext, ".gif", StringComparison.OrdinalIgnoreCase )
					|| string.Equals( ext, ".jpg", StringComparison.OrdinalIgnoreCase ) )
				{
					_ViewData.Add( value );
				}
			}

			IsCheckingRawData = false;
			RaisePropertyChanged( nameof( OpenAllFormPlotsCommand ) );
		}

		/// <summary>
		/// Runs the raw data check for all current rows; OnItemsChanged calls it after every new
		/// row set.
		/// </summary>
		private async void ExecuteCheckForRawData()
		{
			await CheckForRawData( Items );
		}

		/// <summary>
		/// Downloads every viewable raw data entry collected in _ViewData and hands them together
		/// to RawDataHelper; failures are logged and shown as a notification.
		/// </summary>
		private async void ExecuteOpenAllFormPlots()
		{
			if( _ViewData.Count <= 0 )
				return;

			try
			{
				RawDataHelper.ExecuteRawDataForFormPlots( await Model.RawDataModel.GetRawDataAsync( _ViewData.ToArray() ) );
			}
			catch( Exception ex )
			{
				Log.Error( "Unable to open form plots: " + ex.Message, ex );
				Notifications.Error( ResourceHelper.Format<MeasurementValuesViewModel>( "OpenFormPlotsError", ex.GetBaseException().Message ), addAsNew: true );
			}
		}

		/// <summary>
		/// Removes from _ViewData the entries whose target Uuid equals the row's Uuid, so only
		/// results of the new query remain for these rows.
		/// </summary>
		private void ClearData( IEnumerable<MeasurementValueViewModel> items )
		{
			foreach( var item in items )
			{
				_ViewData.RemoveWhere( data => data.Target.Uuid.Equals( item.Uuid ) );
				item.RawData = null;
			}
		}

		/// <summary>
		/// A row passes only when the base filter accepts it and it is measured or unmeasured rows
		/// are shown.
		/// </summary>
		protected override bool Filter( MeasurementValueViewModel item )
		{
			if( !base.Filter( item ) )
				return false;

			return item.IsMeasured || ShowUnmeasuredCharacteristics;
		}

		/// <summary>
		/// Rebuilds grouping from scratch with at most one group description, keyed by the
		/// measurement or the characteristic path through the converters below.
		/// </summary>
		private void UpdateGroups()
		{
			GroupingViewModel.Groups.Clear();

			if( GroupByMeasurement )
				GroupingViewModel.Groups.Add( new NamedPropertyGroupDescription( "", "", MeasurementGroupConverter.Instance ) );

			if( GroupByCharacteristic )
				GroupingViewModel.Groups.Add( new NamedPropertyGroupDescription( "", "", CharacteristicGroupConverter.Instance ) );

			RefreshView();
		}

		/// <summary>
		/// Builds the column list in a fixed order: characteristic path and name, the measured
		/// value attribute, the other value attributes, then optional measurement and
		/// characteristic attribute columns.
		/// </summary>
		private void UpdateColumns()
		{
			if( !Model.IsConnected )
				return;

			var columns = new List<DataGridColumnViewModel>
			{
				new TableColumnViewModel( "Characteristic.Path", ResourceHelper.Get<MeasurementValuesViewModel>( "Path" ), TableColumnType.Text, TableColumnViewModel.DefaultExtractor, o => ( o as MeasurementValueViewModel )?.Characteristic?.Path )
				{ Name = "CharacteristicPath", Description = ResourceHelper.Get<MeasurementValuesViewModel>( "Path" ), CanUserSort = true, CanUserReorder = true, CanToggleVisibility = false },
				new TableColumnViewModel( "Characteristic.Name", ResourceHelper.Get<MeasurementValuesViewModel>( CharacteristicGroupName ), TableColumnType.Text, TableColumnViewModel.DefaultExtractor, o => ( o as MeasurementValueViewModel )?.Characteristic?.Name )
				{ Name = CharacteristicGroupName, Description = ResourceHelper.Get<MeasurementValuesViewModel>( CharacteristicGroupName ), CanUserSort = true, CanUserReorder = true, CanToggleVisibility = false }
			};

			// The measured value attribute is placed first among the attribute columns and
			// filtered out of the following AddRange, so it does not appear twice.
			var measuredValueDefinition = Model.Configuration.ValueAttributes.FirstOrDefault( a => a.Key == WellKnownAttributeKeys.MeasuredValue );
			if( measuredValueDefinition != null )
				columns.Add( new AttributeGrid.AttributeColumnViewModel( measuredValueDefinition, ".", IsReadOnly, "MeasuredValue" ) );

			columns.AddRange( Model.Configuration.ValueAttributes
				.Where( a => a.Key != WellKnownAttributeKeys.MeasuredValue )
				.Select( a => new AttributeGrid.AttributeColumnViewModel( a, ".", IsReadOnly, "Value" ) ) );

			// Measurement and characteristic attribute columns are always read-only and carry the
			// group names that ExportValues uses to pick the right value provider.
			if( ShowMeasurementAttributes )
			{
				columns.AddRange( Model.Configuration.MeasurementAttributes.Select( a => new AttributeGrid.AttributeColumnViewModel( a, MeasurementGroupName, true, MeasurementGroupName, obj => ( obj as MeasurementValueViewModel )?.Measurement ) ) );
			}

			if( ShowCharacteristicAttributes )
			{
				columns.AddRange( Model.Configuration.CharacteristicAttributes.Select( a => new AttributeGrid.AttributeColumnViewModel( a, CharacteristicGroupName, true, CharacteristicGroupName, obj => ( obj as MeasurementValueViewModel )?.Characteristic ) ) );
			}

			TableViewModel.Columns = columns.ToList();
		}

		/// <summary>
		/// Reloads all rows. It marshals itself onto the dispatcher, resets modification tracking,
		/// and then runs the load, calculated values and row building on a background task. The
		/// result is delivered back to FillTable on the dispatcher.
		/// </summary>
		private void UpdateData()
		{
			if( !Dispatcher.CheckAccess() )
			{
				Dispatcher.Invoke( UpdateData );
				return;
			}

			IsModified = false;
			_ModifiedValues.Clear();
			IsRunning = true;

			// Disposing the previous load first means a slower, older load cannot overwrite the
			// rows of a newer one.
			_UpdateDataSubscription?.Dispose();
			_UpdateDataSubscription = TaskManager.Observe( async n =>
				{
					return await Task.Run( () =>
					{
						// Only live mode refetches from the server; in preview mode the passed
						// measurements are reused as they are.
						if( _Measurements != null )
						{
							n.ProgressMode = ProgressMode.Determinate;
							_DataMeasurements = GetData( n );
						}

						UpdateValues( _DataMeasurements, n );
						return UpdateTable( _DataMeasurements, n );
					} ).ConfigureAwait( false );
				}, ResourceHelper.Get<MeasurementValuesViewModel>( "StatusCaption" ) )
				.ObserveOnDispatcher()
				.Subscribe( FillTable, ex =>
				{
					Error = ResourceHelper.Get<MeasurementValuesViewModel>( "UpdateError" ) + "\r\n" + ex.GetBaseException().Message;
					Notifications?.Error( Error );

					RaisePropertyChanged( nameof( MeasurementsCount ) );
					RaisePropertyChanged( nameof( MeasurementsLabel ) );
					IsRunning = false;
					Items = null;
				}, () =>
				{
					IsRunning = false;
				} );
		}

		/// <summary>
		/// Inserts the calculated values into the measurements, reporting only the first
		/// calculation error as a warning. When history is on, it then fetches the plan history for
		/// every characteristic path the measurements reference.
		/// </summary>
		private void UpdateValues( IList<DataMeasurement> measurements, INotifier notifier )
		{
			notifier.SendMessage( ResourceHelper.Get<QdbResources>( "UpdatingCalcChars" ) );
			var exceptions = AddCalculatedValues( measurements );
			if( exceptions.FirstOrDefault() != null )
				Notifications.Warning( ResourceHelper.Get<MeasurementValuesViewModel>( "CalculationError" ) + "\r\n " + exceptions.FirstOrDefault().GetBaseException().Message );

			notifier.SendMessage( ResourceHelper.Get<QdbResources>( "UpdatingChars" ) );
			notifier.ProgressMode = ProgressMode.Indeterminate;

			// Calculated values are applied even without history; only the history fetch below
			// depends on UseHistory.
			if( measurements == null || !UseHistory )
				return;

			var paths = new HashSet<PathInformation>();
			foreach( var measurement in measurements )
			{
				foreach( var dataCharacteristic in measurement.Characteristics )
				{
					// Characteristics unknown to the plan model are skipped, so only existing plan
					// entries get their history fetched.
					var entity = Model[dataCharacteristic.Uuid];
					if( entity != null )
						paths.Add( entity.Path );
				}
			}

			Model.FetchHistory( paths );
		}

		/// <summary>
		/// Each new row set starts a fresh raw data check and updates the value count and its
		/// label.
		/// </summary>
		protected override void OnItemsChanged()
		{
			base.OnItemsChanged();

			ExecuteCheckForRawData();

			RaisePropertyChanged( nameof( MeasurementValuesCount ) );
			RaisePropertyChanged( nameof( MeasurementValuesLabel ) );
		}

		/// <summary>
		/// Tracks edits per row: a row enters the set when its SyncState becomes Modified and
		/// leaves it otherwise. For example, editing two values gives a count of 2; reverting one
		/// of them leaves the view still modified with a count of 1.
		/// </summary>
		protected override void OnItemValueChanged( MeasurementValueViewModel item, AttributeValueChangedEventArgs e )
		{
			if( item == null )
				throw new ArgumentNullException( nameof( item ) );

			if( item.SyncState == DataChange.Modified )
				_ModifiedValues.Add( item );
			else
				_ModifiedValues.Remove( item );

			IsModified = _ModifiedValues.Count > 0;

			base.OnItemValueChanged( item, e );
		}

		/// <summary>
		/// Turns the background records into row view models on the dispatcher and assigns them to
		/// Items in one step.
		/// </summary>
		private void FillTable( IReadOnlyCollection<MeasurementValueData> values )
		{
			// Both caches use reference equality, so all rows of one DataMeasurement instance
			// share one measurement view model, and all rows of one plan entity instance share one
			// characteristic view model.
			var dictCharacteristics = new Dictionary<IInspectionPlanEntity, DataCharacteristicViewModel>( default( ReferenceEqualityComparer<IInspectionPlanEntity> ) );
			var dictMeasurement = new Dictionary<DataMeasurement, DataMeasurementViewModel>( default( ReferenceEqualityComparer<DataMeasurement> ) );

			var list = new List<MeasurementValueViewModel>( values.Count );
			foreach( var value in values )
			{
				if( !dictMeasurement.TryGetValue( value.Measurement, out var measurementVm ) )
				{
					measurementVm = new DataMeasurementViewModel( value.Measurement, Model );
					dictMeasurement[value.Measurement] = measurementVm;
				}

				if( !dictCharacteristics.TryGetValue( value.InspectionPlanEntity, out var characteristicVm ) )
				{
					// The calculated flag comes from _CalculatedDataCharacteristics, which
					// CreateMeasurementValueData filled during the same load.
					characteristicVm = new DataCharacteristicViewModel( value.InspectionPlanEntity, value.Characteristic, Model, _CalculatedDataCharacteristics.Contains( value.Characteristic ) );
					dictCharacteristics.Add( value.InspectionPlanEntity, characteristicVm );
				}

				var itemVm = new MeasurementValueViewModel( value.Characteristic.Value, measurementVm, characteristicVm, Model, _InspectionPlanLookupService, _SettingsService, false );
				list.Add( itemVm );
			}

			Items = list;
		}

		/// <summary>
		/// Builds one record per measurement and characteristic that resolves to a plan entity,
		/// optionally including unmeasured characteristics. A failure is reported and yields an
		/// empty result instead of faulting the load.
		/// </summary>
		private IReadOnlyCollection<MeasurementValueData> UpdateTable( ICollection<DataMeasurement> measurements, INotifier notifier )
		{
			if( measurements == null )
				return Array.Empty<MeasurementValueData>();

			var list = new List<MeasurementValueData>();
			// Saves the model's history flag so it can be restored in the finally block. For
			// example, with the model flag false and both CanUseHistory and UseHistory true,
			// reading runs with history on and the flag returns to false afterwards.
			var useHistory = Model.UseHistory;

			if( Model.UseHistory != ( CanUseHistory && UseHistory ) )
				Model.UseHistory = CanUseHistory && UseHistory;

			// Progress advances once per measurement through SetProgress.
			using( notifier.PushScope( 100, 0, measurements.Count ) )
				try
				{
					var index = 0;
					foreach( var measurement in measurements )
					{
						var dataCharacteristics = GetDataCharacteristics( measurement, ShowUnmeasuredCharacteristics );
						list.AddRange( dataCharacteristics
							.Select( characteristic => CreateMeasurementValueData( measurement, characteristic ) )
							.FilterNull() );

						notifier.SendMessage( ResourceHelper.Format<QdbResources>( "MeasurementsRead", index, measurements.Count ) );
						notifier.SetProgress();
						index++;
					}

					return list;
				}
				catch( Exception ex )
				{
					Notifications?.Error( ResourceHelper.Get<MeasurementValuesViewModel>( "UpdateError" ) + "\r\n" + ex.GetBaseException().Message );
					return Array.Empty<MeasurementValueData>();
				}
				finally
				{
					if( Model.UseHistory != useHistory )
						Model.UseHistory = useHistory;
				}
		}

		/// <summary>
		/// Returns the measurement's own characteristics, or an empty array when it has none. When
		/// unmeasured characteristics are requested and the part is known to the plan, the plan's
		/// characteristics below that part are merged in.
		/// </summary>
		private IEnumerable<DataCharacteristic> GetDataCharacteristics( DataMeasurement measurement, bool includeUnmeasuredCharacteristics )
		{
			if( !includeUnmeasuredCharacteristics || Model[measurement.PartUuid] == null )
				return measurement.Characteristics ?? new DataCharacteristic[0];

			// Keyed by Uuid so AddChildren can tell which characteristics already have measured
			// data.
			var dataCharacteristics = measurement.Characteristics == null ? new Dictionary<Guid, DataCharacteristic>() : measurement.Characteristics.ToDictionary( ch => ch.Uuid );
			AddChildren( dataCharacteristics, Model[measurement.PartUuid].Path );
			return dataCharacteristics.Values;
		}

		/// <summary>
		/// Walks the characteristic entries under a path recursively, descending into
		/// characteristics only. It adds an empty DataCharacteristic for every characteristic that
		/// has no data under its own Uuid or any alternative Uuid the model knows for it.
		/// </summary>
		private void AddChildren( IDictionary<Guid, DataCharacteristic> dataCharacteristics, PathInformation path )
		{
			foreach( var inspectionPlanEntity in Model.GetChildren( path ) )
			{
				if( inspectionPlanEntity.Type == InspectionPlanEntity.Characteristic )
				{
					// Checking the alternative Uuids keeps a characteristic that was measured
					// under another Uuid from appearing a second time as unmeasured.
					if( !Model.FindAlternativeGuids( inspectionPlanEntity.Uuid ).Any( dataCharacteristics.ContainsKey ) )
					{
						dataCharacteristics[inspectionPlanEntity.Uuid] = new DataCharacteristic
						{
							Path = inspectionPlanEntity.Path,
							Timestamp = inspectionPlanEntity.Timestamp,
							Version = inspectionPlanEntity.Version,
							Uuid = inspectionPlanEntity.Uuid
						};
					}

					AddChildren( dataCharacteristics, inspectionPlanEntity.Path );
				}
			}
		}

		/// <summary>
		/// Resolves the plan entity for one characteristic value, or returns null so that unknown
		/// characteristics produce no row. Calculated characteristics are recorded on the way.
		/// </summary>
		private MeasurementValueData CreateMeasurementValueData( DataMeasurement measurement, DataCharacteristic characteristic )
		{
			var inspectionPlanEntity = _ImportPreviewMode
				? Model[characteristic.Path]
				: Model[characteristic.Uuid];
			if( inspectionPlanEntity == null )
				return null;

			var isCalculatedCharacteristic = inspectionPlanEntity.IsCalculatedCharacteristic();

			// With history, the entity is looked up at the measurement time, or at the current
			// time when the measurement has none. If no historic version exists, a plain copy of
			// the current entity's basic fields is used instead.
			if( Model.UseHistory && !_ImportPreviewMode )
			{
				// Ermittlung des aktuellen Charakteristik-Extrahats
				var historyInspectionPlanEntity = Model[characteristic.Uuid, measurement.Time ?? DateTime.Now];
				if( historyInspectionPlanEntity != null )
				{
					inspectionPlanEntity = historyInspectionPlanEntity;
					isCalculatedCharacteristic = historyInspectionPlanEntity.IsCalculatedCharacteristic();
				}
				else
				{
					inspectionPlanEntity = new SimpleInspectionPlanEntity( inspectionPlanEntity.Uuid, inspectionPlanEntity.Version, inspectionPlanEntity.Timestamp, inspectionPlanEntity.Comment,
						inspectionPlanEntity.Path, inspectionPlanEntity.Type );
				}
			}

			if( isCalculatedCharacteristic )
				_CalculatedDataCharacteristics.Add( characteristic );

			return new MeasurementValueData( measurement, characteristic, inspectionPlanEntity );
		}

		/// <summary>
		/// Instance entry point: finds the calculated characteristics of the parts the measurements
		/// touch and computes them using this view model's lookup service. Errors are collected,
		/// never thrown.
		/// </summary>
		private Exception[] AddCalculatedValues( ICollection<DataMeasurement> measurements )
		{
			if( measurements == null || measurements.IsEmpty() )
				return new Exception[0];

			var calculatedCharacteristicEntities = GetCalculatedInspectionPlanCharacteristics( measurements, Model, _ImportPreviewMode );
			return AddCalculatedValues( measurements, calculatedCharacteristicEntities, _InspectionPlanLookupService, false, _ImportPreviewMode );
		}

		/// <summary>
		/// Public entry point for callers outside the grid; it creates its own lookup service from
		/// the given model and rethrows the first formula error when throwError is true.
		/// </summary>
		public static Exception[] AddCalculatedValues( ICollection<DataMeasurement> measurements, AbstractInspectionPlanModel inspectionPlanModel, bool throwError )
		{
			if( measurements == null || measurements.IsEmpty() || inspectionPlanModel == null )
				return new Exception[0];

			var calculatedCharacteristicEntities = GetCalculatedInspectionPlanCharacteristics( measurements, inspectionPlanModel );
			return AddCalculatedValues( measurements, calculatedCharacteristicEntities, LookupServiceAdapter.CreateLookupService( inspectionPlanModel ), throwError );
		}

		/// <summary>
		/// Evaluates each calculated characteristic's formula for every measurement of the same
		/// part and writes the result into the measurement's characteristics, replacing or removing
		/// the old entry. Measurements are changed in place at the end; only those touched by at
		/// least one formula get a new array.
		/// </summary>
		internal static Exception[] AddCalculatedValues( ICollection<DataMeasurement> measurements, IInspectionPlanEntity[] calculatedCharacteristics, IInspectionPlanLookupService inspectionPlanLookupService, bool throwError, bool findCharacteristicsByPath = false )
		{
			if( measurements.IsNullOrEmpty() || calculatedCharacteristics.IsNullOrEmpty() || inspectionPlanLookupService == null )
				return new Exception[0];

			var interpreter = inspectionPlanLookupService.CreateMathInterpreter();

			List<Exception> exceptions = null;
			var dict = new Dictionary<DataMeasurement, Dictionary<Guid, DataCharacteristic>>();
			foreach( var characteristic in calculatedCharacteristics )
			{
				var formula = characteristic.GetFormula();
				if( string.IsNullOrEmpty( formula ) )
					continue;

				try
				{
					// Each formula is parsed once per characteristic, and the parsed interpreter
					// is then evaluated for every matching measurement.
					interpreter.Parse( formula, characteristic.Path );

					foreach( var measurement in measurements )
					{
						// A formula applies only to measurements whose part path equals the
						// characteristic's parent part path, so characteristics of other parts are
						// never computed for it.
						if( inspectionPlanLookupService.GetEntity( measurement.PartUuid )?.Path != characteristic.Path.ParentPartPath )
							continue;

						// The working dictionary is created lazily from the measurement's current
						// characteristics, so results of several formulas for the same measurement
						// accumulate in it.
						if( !dict.ContainsKey( measurement ) )
							dict.Add( measurement, measurement.Characteristics.ToDictionary( dc => dc.Uuid ) );

						// Operands are resolved against the same measurement: characteristic
						// references through GetMeasurementValue and attribute keys through
						// GetMeasurementAttribute, with the measurement time passed along.
						var result = interpreter.GetResult(
							p => GetMeasurementValue( measurement, p, inspectionPlanLookupService, findCharacteristicsByPath ),
							key => GetMeasurementAttribute( measurement, key ),
							measurement.Time );

						var existingCharInMeasurement = measurement.Characteristics.SingleOrDefault( dc => dc.Uuid == characteristic.Uuid );

						var dataCh = CreateDataCharacteristicForCalculatedValue( result, characteristic, existingCharInMeasurement );

						// A null result with no other attributes left removes the characteristic
						// instead of keeping an empty value.
						if( dataCh != null )
							dict[measurement][characteristic.Uuid] = dataCh;
						else
							dict[measurement].Remove( characteristic.Uuid );
					}
				}
				catch( Exception ex )
				{
					// Without throwError, a failing formula is wrapped with the characteristic's
					// path, and the characteristic is removed from every measurement so no stale
					// calculated value is shown.
					if( throwError )
						throw;

					exceptions = exceptions ?? new List<Exception>();
					exceptions.Add( new Exception( ResourceHelper.Format( typeof( QdbResources ), "FormulaParsingError", characteristic.Path, ex.Message ), ex ) );
					foreach( var measurement in measurements )
					{
						if( !dict.ContainsKey( measurement ) )
							dict.Add( measurement, measurement.Characteristics.ToDictionary( dc => dc.Uuid ) );

						dict[measurement].Remove( characteristic.Uuid );
					}
				}
			}

			foreach( var measurement in dict.Keys )
				measurement.Characteristics = dict[measurement].Values.ToArray();

			return exceptions?.ToArray() ?? new Exception[0];
		}

		/// <summary>
		/// Collects the calculated characteristics of every distinct parent part of the
		/// characteristics present in the measurements; an empty input or no resolvable
		/// characteristics give an empty array.
		/// </summary>
		private static IInspectionPlanEntity[] GetCalculatedInspectionPlanCharacteristics( ICollection<DataMeasurement> measurements, IAbstractInspectionPlanModel inspectionPlanModel, bool findCharacteristicsByPath = false )
		{
			if( measurements == null || measurements.IsEmpty() )
				return new IInspectionPlanEntity[0];

			var characteristics = GetInspectionPlanCharacteristics( measurements, inspectionPlanModel, findCharacteristicsByPath ).ToArray();
			if( characteristics.IsEmpty() )
				return new IInspectionPlanEntity[0];

			return characteristics.Select( characteristic => characteristic.Path.ParentPartPath )
				.Distinct()
				.SelectMany( part => GetCalculatedCharacteristics( part, inspectionPlanModel ) )
				.ToArray();
		}

		/// <summary>
		/// Resolves each measured characteristic to its plan entity by path or Uuid, dropping
		/// unresolved ones. For a concrete InspectionPlanModel it loads the direct children of each
		/// non-root parent part, at most once per part.
		/// </summary>
		private static IEnumerable<IInspectionPlanEntity> GetInspectionPlanCharacteristics( IEnumerable<DataMeasurement> measurements, IAbstractInspectionPlanModel inspectionPlanModel, bool findCharacteristicsByPath = false )
		{
			if( measurements == null )
				return new IInspectionPlanEntity[0];

			var characteristics = new List<IInspectionPlanEntity>();
			var parts = new HashSet<PathInformation>();

			foreach( var measurement in measurements )
			{
				foreach( var characteristic in measurement.Characteristics.Select( c => findCharacteristicsByPath ? inspectionPlanModel[c.Path] : inspectionPlanModel[c.Uuid] ).FilterNull() )
				{
					var partPath = characteristic.Path.ParentPartPath;
					if( !partPath.IsRoot && !parts.Contains( partPath ) && inspectionPlanModel is InspectionPlanModel )
					{
						inspectionPlanModel.FetchAll( childrenOnly: true, partPaths: new[] { partPath } );
						parts.Add( partPath );
					}

					characteristics.Add( characteristic );
				}
			}

			return characteristics;
		}

		/// <summary>
		/// Fully loads the plan below the part path and returns its calculated descendants; a null
		/// path or disconnected model gives an empty list.
		/// </summary>
		private static IEnumerable<IInspectionPlanEntity> GetCalculatedCharacteristics( PathInformation rootPath, IAbstractInspectionPlanModel model )
		{
			if( rootPath == null || !model.IsConnected )
				return new IInspectionPlanEntity[0];

			model.FetchAll( childrenOnly: false, partPaths: new[] { rootPath } );
			return model.EnumerateDescendants( rootPath, EnumerationMode.All ).Where( InspectionPlanEntityExtensions.IsCalculatedCharacteristic ).ToList();
		}

		/// <summary>
		/// Builds the data characteristic holding a calculated value. It keeps the existing value's
		/// attributes except the measured value and puts the new measured value first. For example,
		/// existing attributes {measured 1.0, X} with result 2.5 give [measured 2.5, X]; a null
		/// result with only a measured value before gives no attributes and returns null.
		/// </summary>
		private static DataCharacteristic CreateDataCharacteristicForCalculatedValue( double? calculatedValue, IInspectionPlanEntity characteristic, DataCharacteristic existingDataCharacteristic )
		{
			IEnumerable<Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute> attributes = existingDataCharacteristic?.Value?.Attributes ?? new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute[0];
			attributes = attributes.Where( attr => attr.Key != WellKnownAttributeKeys.MeasuredValue );

			if( calculatedValue.HasValue )
				attributes = attributes.Prepend( new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute( WellKnownAttributeKeys.MeasuredValue, calculatedValue.Value ) );

			var attrs = attributes.ToArray();
			if( attrs.IsEmpty() )
				return null;

			return new DataCharacteristic
			{
				Path = PathInformation.Combine( characteristic.Path.ParentPath, characteristic.Path.TypedName ),
				Attributes = AttributeConverter.Convert( characteristic.GetAllAttributes() ),
				Timestamp = characteristic.Timestamp,
				Uuid = characteristic.Uuid,
				Version = characteristic.Version,
				Value = new DataValue( attrs ),
			};
		}

		/// <summary>
		/// Finds the operand value for a formula reference: by exact path in preview mode,
		/// otherwise by the Uuid the lookup service gives for that path. A reference that finds no
		/// data, or data without a measured value, yields null.
		/// </summary>
		private static double? GetMeasurementValue( DataMeasurement measurement, PathInformation characteristicPath, IInspectionPlanLookupService inspectionPlanLookupService, bool findCharacteristicsByPath = false )
		{
			var dataCharacteristic = findCharacteristicsByPath
				? measurement.Characteristics.Where( dc => dc.Path == characteristicPath ).UniqueOrDefault()
				: measurement.Characteristics.Where( dc =>
				{
					var characteristicUuid = inspectionPlanLookupService.GetEntity( characteristicPath )?.Uuid;
					return characteristicUuid.HasValue && dc.Uuid == characteristicUuid;
				} ).UniqueOrDefault();
			return dataCharacteristic?.Value?.MeasuredValue;
		}

		/// <summary>
		/// Any exception from GetDoubleAttributeValue becomes null, so the interpreter receives no
		/// value rather than an error for that attribute.
		/// </summary>
		private static double? GetMeasurementAttribute( DataMeasurement meas, ushort key )
		{
			try
			{
				return meas.GetDoubleAttributeValue( key );
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Exports the rows currently in the view, in view order, to Excel. Each row gets Uuid,
		/// status, raw data flag, characteristic name and path, then one column per attribute
		/// column. Attribute headers join the key and description, so key 1 with description "Text"
		/// becomes "K1 Text".
		/// </summary>
		private void ExportValues()
		{
			var table = new DataTable();
			var columns = TableViewModel.Columns
				.OfType<AttributeGrid.AttributeColumnViewModel>()
				.FilterNull()
				.ToList();
			table.Columns.Add( nameof( MeasurementValueViewModel.Uuid ), typeof( string ) );
			table.Columns.Add( ResourceHelper.Get<MeasurementValuesViewModel>( nameof( MeasurementValueViewModel.Status ) ), typeof( int ) );
			table.Columns.Add( ResourceHelper.Get<MeasurementValuesViewModel>( "RawData" ), typeof( bool ) );
			table.Columns.Add( ResourceHelper.Get<MeasurementValuesViewModel>( CharacteristicGroupName ), typeof( string ) );
			table.Columns.Add( ResourceHelper.Get<MeasurementValuesViewModel>( "Path" ), typeof( string ) );

			foreach( var column in columns )
				table.Columns.Add( string.Format( "K{0} {1}", column.AttributeDefinition.Key, column.AttributeDefinition.Description ), column.GetDataType() );

			foreach( var value in GetView( Items ).OfType<MeasurementValueViewModel>() )
			{
				var values = new List<object> { value.Uuid, (int)value.Status, value.HasRawData, value.Characteristic.Name, value.Characteristic.Path.ToString() };
				foreach( var column in columns )
				{
					// Attribute values come from the row itself, or from its characteristic or
					// measurement when the column belongs to that group, matching how
					// UpdateColumns built the columns.
					IAttributeValueProviderViewModel provider = value;
					if( column.GroupName == CharacteristicGroupName )
						provider = value.Characteristic;
					else if( column.GroupName == MeasurementGroupName )
						provider = value.Measurement;

					var attributeValue = provider[column.AttributeDefinition.Key]?.Value;
					// A catalog entry in the measured value column is exported as its numeric key,
					// cast to double.
					if( column.AttributeDefinition.Key == WellKnownAttributeKeys.MeasuredValue && attributeValue is CatalogEntry catalogEntry )
						attributeValue = (double)catalogEntry.Key;

					values.Add( attributeValue );
				}

				table.Rows.Add( values.ToArray() );
			}

			try
			{
				ExcelExporter.Export( Messenger, table );
			}
			catch( Exception e )
			{
				Notifications.Error( e.GetBaseException().Message );
			}
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger( "MeasurementValuesViewModel" );
		/// <summary>
		/// Shared comparer for _CalculatedDataCharacteristics.
		/// </summary>
		private static readonly Common.InspectionPlanBaseComparer InspectionPlanBaseComparer = new Common.InspectionPlanBaseComparer();

		/// <summary>
		/// Reverting discards the edits by reloading all data; UpdateData also clears the modified
		/// set.
		/// </summary>
		private void RevertChanges()
		{
			UpdateData();
		}

		/// <summary>
		/// Asks for confirmation with No as the default button; only Yes saves.
		/// </summary>
		private async void ExecuteApplyChanges()
		{
			var message = ResourceHelper.Get( typeof( QdbResources ), "AskCommitMeasurementChanges" );
			var title = ResourceHelper.Get( typeof( QdbResources ), "AreYouSure" );
			var result = Messenger.ShowDialog( title, message, MessageBoxButton.YesNo, image: MessageBoxImage.Question, defaultResult: MessageBoxResult.No );
			if( result != MessageBoxResult.Yes )
				return;

			await ApplyChanges().ConfigureAwait( false );
		}

		/// <summary>
		/// Saves through the task manager without cancellation and reports failures as a
		/// notification. It then reloads unless updateAfter is false, which the close path uses
		/// because the view is about to close.
		/// </summary>
		private async Task ApplyChanges( bool updateAfter = true )
		{
			try
			{
				await TaskManager.RunWithoutCancellation( n => Task.Run( SaveChanges ), ResourceHelper.Get<MeasurementValuesViewModel>( "SaveChanges" ) );
			}
			catch( Exception e )
			{
				Log.Error( "Unable to apply measurement changes", e );
				Notifications.Error( ResourceHelper.Get<QdbResources>( "UnableToUpdateMeasurements" ) + "\n\n" + e.GetBaseException().Message );
			}

			if( updateAfter )
				UpdateData();
		}

		/// <summary>
		/// Collects every modified row into an updated measurement per measurement Uuid and uploads
		/// them in one call. Rows that are not modified are ignored, and nothing is sent when no
		/// row is modified.
		/// </summary>
		private async Task SaveChanges()
		{
			if( Items == null )
				return;

			var updatedMeasurements = new Dictionary<Guid, DataMeasurement>();
			foreach( var item in Items )
			{
				if( item.SyncState != DataChange.Modified )
					continue;

				var measurementuuid = item.Measurement.Uuid;
				var dataMeasurement = item.Measurement.DataMeasurement;
				// The characteristic and its edited value are passed through ToSoap, XmlClone and
				// ToRest before being placed into the measurement that is sent.
				var characteristic = item.Characteristic.DataCharacteristic.ToSoap().XmlClone().ToRest();
				characteristic.Value = ( (ViewModelBase<DataValue>)item ).Model.ToSoap().XmlClone().ToRest();

				// Each measurement is converted only once, so several edited values of the same
				// measurement end up in one uploaded object.
				if( !updatedMeasurements.ContainsKey( measurementuuid ) )
					updatedMeasurements[measurementuuid] = dataMeasurement.ToSoap().XmlClone().ToRest();

				var data = updatedMeasurements[measurementuuid];
				// Replaces an existing entry with the same Uuid, so each characteristic appears
				// once per measurement with its edited value.
				data.Characteristics = data.Characteristics.Where( c => c.Uuid != characteristic.Uuid ).Append( characteristic ).ToArray();
			}

			if( updatedMeasurements.Count <= 0 )
				return;

			foreach( var measurement in updatedMeasurements.Values )
			{
				foreach( var characteristic in measurement.Characteristics )
				{
					// For calculated characteristics the measured value attribute is removed
					// before upload, so only their other attributes are written to the server.
					if( _CalculatedDataCharacteristics.Contains( characteristic ) && characteristic.Value.Attributes is not null )
					{
						characteristic.Value.Attributes = characteristic.Value.Attributes.Where( att => att.Key != WellKnownAttributeKeys.MeasuredValue ).ToArray();
					}
				}
			}

			using var ds = Model.QualityDatabaseFactory.CreateQualityDatabase( Model.Connection, _LoginRequestHandler );
			await ds.DataServiceRest.UpdateMeasurementValues( updatedMeasurements.Values.ToArray() ).ConfigureAwait( false );
		}

		/// <summary>
		/// Offers saving only when there are unsaved edits, and closes the view afterwards whether
		/// or not the save succeeded.
		/// </summary>
		private async void ExecuteClose( IClosingHandler handler )
		{
			if( IsModified && Messenger.ShowDialog( ResourceHelper.Get<MeasurementValuesViewModel>( "SaveChanges" ), ResourceHelper.Get<MeasurementValuesViewModel>( "AskSaveChanges" ), MessageBoxButton.YesNo, image: MessageBoxImage.Question ) == MessageBoxResult.Yes )
				await ApplyChanges( false );

			handler.Close();
		}

		/// <summary>
		/// Fetches the live measurements in groups of Uuids, one blocking service call per group,
		/// each filtered by aggregation selection, order and the optional search condition. This
		/// runs on the background task of UpdateData.
		/// </summary>
		private List<DataMeasurement> GetData( INotifier notifier )
		{
			var measurements = new List<DataMeasurement>();

			if( !Model.IsConnected )
				return measurements;

			using var ds = Model.QualityDatabaseFactory.CreateQualityDatabase( Model.Connection, _LoginRequestHandler );

			var timer = Stopwatch.StartNew();

			var uuids = _Measurements.Select( m => m.Uuid );
			// Each SimpleMeasurement's Uuid must be unique, because ToDictionary throws on
			// duplicate keys.
			var uuidPartLookup = _Measurements.ToDictionary( k => k.Uuid, v => v.PartUuid );

			var filter = new MeasurementValueFilterAttributes
			{
				AggregationMeasurements = AggregationMeasurementSelection,
				OrderBy = new[] { new Order( 4, OrderDirection.Ascending, Entity.Measurement ) },
				SearchCondition = _AttributeCondition
			};

			var totalMeasurements = _Measurements.Count;
			var totalCharacteristics = 0;

			foreach( var uuidChunk in uuids.Split( 500 ) )
			{
				using( notifier.PushMessage( ResourceHelper.Format<QdbResources>( "MeasurementsRetrieved", measurements.Count, totalMeasurements ) ) )
				{
					filter.MeasurementUuids = uuidChunk.ToArray();

					var measurementsChunk = ds.DataServiceRest.GetMeasurementValues( null, filter ).Result;

					foreach( var measurement in measurementsChunk )
					{
						// The part Uuid is copied from the requested list onto each fetched
						// measurement, because later steps resolve the part through PartUuid.
						measurement.PartUuid = uuidPartLookup[measurement.Uuid];

						if( measurement.Characteristics != null )
							totalCharacteristics += measurement.Characteristics.Length;
					}

					measurements.AddRange( measurementsChunk );
				}
			}

			Log.DebugFormat( "{0} measurements and {1} measurement values fetched in {2} ms.", measurements.Count, totalCharacteristics, timer.ElapsedMilliseconds );
			return measurements;
		}

		/// <summary>
		/// Deletes the selected non-calculated values. Characteristics are grouped by measurement
		/// Uuid, their remaining characteristics are uploaded, and the deleted rows are replaced by
		/// empty rows. For example, with characteristics A, B and calculated C, deleting A uploads
		/// [B].
		/// </summary>
		private async void ExecuteDeleteValues()
		{
			if( Items == null )
				return;

			// Calculated values are excluded because they come from formulas rather than stored
			// data.
			var selectedMeasurementValueViewModels = GetSelection()?.Where( i => !i.Characteristic.IsCalculated )?.ToList();
			if( selectedMeasurementValueViewModels.IsNullOrEmpty() )
				return;

			var result = Messenger.ShowDialog( ResourceHelper.Get<QdbResources>( "AreYouSure" ), ResourceHelper.Format( typeof( QdbResources ), "AskDelMeasurementValues", selectedMeasurementValueViewModels.Count ), MessageBoxButton.YesNo, image: MessageBoxImage.Question, defaultResult: MessageBoxResult.No );
			if( result != MessageBoxResult.Yes )
				return;

			var characteristicComparer = new GenericPropertyEqualityComparer<DataCharacteristic, Guid>( c => c.Uuid );
			var measurementComparer = new GenericPropertyEqualityComparer<DataMeasurementViewModel, Guid>( c => c.Uuid );

			var dataMeasurements = new List<(DataMeasurement dataMeasurement, DataCharacteristic[] undoCharacteristics)>();
			foreach( var valuesPerDataMeasurement in selectedMeasurementValueViewModels.GroupBy( i => i.Measurement, measurementComparer ) )
			{
				var dataMeasurement = valuesPerDataMeasurement.Key.DataMeasurement;
				// The previous characteristic array is kept so the in-memory measurement can be
				// restored if the upload fails.
				var undoCharacteristics = dataMeasurement.Characteristics;
				var remainingCharacteristics = dataMeasurement.Characteristics
					.Where( c => !_CalculatedDataCharacteristics.Contains( c ) )
					.Except( valuesPerDataMeasurement.Select( dataCharacteristicViewModel => dataCharacteristicViewModel.Characteristic.DataCharacteristic ), characteristicComparer )
					.ToArray();

				dataMeasurement.Characteristics = remainingCharacteristics;
				dataMeasurements.Add( (dataMeasurement, undoCharacteristics) );
			}

			try
			{
				using var ds = Model.QualityDatabaseFactory.CreateQualityDatabase( Model.Connection, _LoginRequestHandler );
				await ds.DataServiceRest.UpdateMeasurementValues( dataMeasurements.Select( d => d.dataMeasurement ).ToArray() );

				// Replacement rows get a null value, so they stay in the grid as unmeasured and
				// are hidden unless unmeasured characteristics are shown.
				var newItems = selectedMeasurementValueViewModels.Select( item => new MeasurementValueViewModel( null, item.Measurement, item.Characteristic, Model, _InspectionPlanLookupService, _SettingsService, item.IsReadOnly ) );
				Items = Items.Except( selectedMeasurementValueViewModels ).Concat( newItems ).ToList();
			}
			catch( Exception e )
			{
				// Restores every measurement's characteristics, so the displayed data matches the
				// server again after a failed upload.
				foreach( var dataMeasurement in dataMeasurements )
				{
					dataMeasurement.dataMeasurement.Characteristics = dataMeasurement.undoCharacteristics;
				}

				Notifications.Error( ResourceHelper.Get( typeof( QdbResources ), "OperationFailed" ) + Environment.NewLine + Environment.NewLine + e.GetBaseException().Message );
			}
		}

		/// <summary>
		/// Maps a sortable column name to a dedicated comparer; any other column gets null.
		/// </summary>
		public override IComparer<IAttributeValueProviderViewModel> GetComparer( string path )
		{
			switch( path )
			{
				case "CharacteristicPath":
					return new MeasurementValuePathComparer();
				case CharacteristicGroupName:
					return new MeasurementValuePathNameComparer( Model );
				case "CharacteristicStatus":
					return new MeasurementValueStatusComparer();
				case "Zusatzdaten":
					return new RawDataComparer();
			}

			return null;
		}

		/// <summary>
		/// Also disposes a load that may still be running, so its result is not applied after
		/// disposal.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			_UpdateDataSubscription?.Dispose();
		}

		/// <summary>
		/// Group key for grouping by characteristic: the characteristic path as a string, so all
		/// values of one characteristic share a group.
		/// </summary>
		private class CharacteristicGroupConverter : IValueConverter
		{
			public static CharacteristicGroupConverter Instance { get; } = new CharacteristicGroupConverter();

			public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
			{
				return ( value as MeasurementValueViewModel )?.Characteristic.Path.ToString();
			}

			public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Group key for grouping by measurement; it wraps each row's measurement so grouping and
		/// group order follow MeasurementGroup's equality and comparison.
		/// </summary>
		private class MeasurementGroupConverter : IValueConverter
		{
			public static MeasurementGroupConverter Instance { get; } = new MeasurementGroupConverter();
			public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
			{
				if( value is MeasurementValueViewModel itemVM )
					return new MeasurementGroup( itemVM.Measurement );

				return null;
			}

			public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// A new wrapper is created for every row. Equality and hash code therefore rely on the
			/// wrapped measurement instance, and ToString gives the header text, with an empty
			/// string for a measurement without a name.
			/// </summary>
			private class MeasurementGroup : IComparable<MeasurementGroup>, IComparable, IEquatable<MeasurementGroup>
			{
				private readonly MeasurementViewModel _Measurement;

				public MeasurementGroup( MeasurementViewModel measurement )
				{
					_Measurement = measurement ?? throw new ArgumentNullException( nameof( measurement ) );
				}

				public override int GetHashCode()
				{
					return _Measurement.GetHashCode();
				}

				public override string ToString()
				{
					return _Measurement.Name ?? string.Empty;
				}

				public override bool Equals( object obj )
				{
					return ( obj as MeasurementGroup )?.Equals( this ) ?? false;
				}

				/// <summary>
				/// Any object that is not a MeasurementGroup sorts before this group.
				/// </summary>
				public int CompareTo( object obj )
				{
					if( obj is MeasurementGroup other )
						return CompareTo( other );

					return 1;
				}

				/// <summary>
				/// Orders newest first by negating the time comparison; a group at 11:00 sorts
				/// before one at 10:00.
				/// </summary>
				public int CompareTo( MeasurementGroup other )
				{
					if( ReferenceEquals( this, other ) )
						return 0;

					if( other is null )
						return 1;

					return DateTime.Compare( _Measurement.TimeOrCreationDate, other._Measurement.TimeOrCreationDate ) * -1;
				}

				public bool Equals( MeasurementGroup other )
				{
					return ReferenceEquals( _Measurement, other._Measurement );
				}
			}
		}

		/// <summary>
		/// Immutable record passed from the background load to FillTable: the measurement, its data
		/// characteristic, and the plan entity, possibly a historic one, chosen for the row.
		/// </summary>
		private class MeasurementValueData
		{
			public MeasurementValueData( DataMeasurement measurement, DataCharacteristic characteristic, IInspectionPlanEntity inspectionPlanEntity )
			{
				Measurement = measurement;
				Characteristic = characteristic;
				InspectionPlanEntity = inspectionPlanEntity;
			}

			public DataMeasurement Measurement { get; }

			public DataCharacteristic Characteristic { get; }

			public IInspectionPlanEntity InspectionPlanEntity { get; }
		}

		/// <summary>
		/// Sorts rows by characteristic path using the shared path comparer.
		/// </summary>
		private class MeasurementValuePathComparer : IComparer<IAttributeValueProviderViewModel>
		{
			public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
			{
				var vm1 = x as MeasurementValueViewModel;
				var vm2 = y as MeasurementValueViewModel;

				return Common.PathInformationComparer.Default.Compare( vm1?.Characteristic?.Path, vm2?.Characteristic?.Path );
			}
		}

		/// <summary>
		/// Sorts rows using the plan model's own comparer on the characteristic entities.
		/// </summary>
		private class MeasurementValuePathNameComparer : IComparer<IAttributeValueProviderViewModel>
		{
			private readonly AbstractInspectionPlanModel _InspectionPlan;

			public MeasurementValuePathNameComparer( AbstractInspectionPlanModel inspectionPlan )
			{
				_InspectionPlan = inspectionPlan;
			}

			public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
			{
				var vm1 = x as MeasurementValueViewModel;
				var vm2 = y as MeasurementValueViewModel;

				return _InspectionPlan.Comparer.Compare( vm1?.Characteristic.Model, vm2?.Characteristic.Model );
			}
		}

		/// <summary>
		/// Sorts by numeric status value, with rows without a status first.
		/// </summary>
		private class MeasurementValueStatusComparer : IComparer<IAttributeValueProviderViewModel>
		{
			public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
			{
				var vm1 = x as MeasurementValueViewModel;
				var vm2 = y as MeasurementValueViewModel;

				var value1 = vm1?.Status;
				var value2 = vm2?.Status;

				if( !value1.HasValue && !value2.HasValue )
					return 0;

				if( !value1.HasValue )
					return -1;

				if( !value2.HasValue )
					return 1;

				return ( (int)value1.Value ).CompareTo( ( (int)value2.Value ) );
			}
		}

		/// <summary>
		/// Sorts rows without raw data before rows with it; non-row items count as missing and come
		/// first.
		/// </summary>
		private class RawDataComparer : IComparer<IAttributeValueProviderViewModel>
		{
			public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
			{
				var vm1 = x as MeasurementValueViewModel;
				var vm2 = y as MeasurementValueViewModel;

				var value1 = vm1?.HasRawData;
				var value2 = vm2?.HasRawData;

				if( !value1.HasValue && !value2.HasValue )
					return 0;

				if( !value1.HasValue )
					return -1;

				if( !value2.HasValue )
					return 1;

				return value1.Value.CompareTo( value2.Value );
			}
		}
	}
}
