/*
 * Backs a measurement editor: it holds a list of MeasurementViewModel items, builds table columns
 * from the model's measurement attributes, and offers commands to set status, submit, discard,
 * delete, show values, edit raw data and export. Initialize has to run before Refresh, because
 * Refresh enables status editing and rebuilds columns only when IsInitialized is true. Edits stay
 * on the items as dirty state until submit sends them through a quality database opened for that
 * one operation; deletion follows the same pattern. Both run through TaskManager and then return
 * to the dispatcher before touching the items. Raw-data flags are reloaded in the background
 * whenever the items change, and the nested comparers sort the columns that are not attribute
 * columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight.CommandWpf;

using log4net;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.QdbExplorer.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.QdbImage;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.ComponentModel;

using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
   /// <summary>
   /// Editor for measurement values that also takes part in navigation: NavigateTo activates it and
   /// NavigateFrom can veto leaving while unsaved edits exist.
   /// </summary>
   public class MeasurementEditorViewModel : AttributeItemProviderViewModelBase<MeasurementViewModel>, INavigation
   {
      /// <summary>
      /// Shared by every MeasurementPathComparer instance to order measurements by the path of
      /// their parent part.
      /// </summary>
      private static readonly Common.PathInformationComparer PathInformationComparer = new Common.PathInformationComparer();
      private static readonly ILog Log = LogManager.GetLogger( "MeasurementEditorViewModel" );

      /// <summary>
      /// Key of the catalog attribute that holds the measurement status; status commands, status
      /// sorting and the MeasurementStatusEnabled check all look it up.
      /// </summary>
      private const ushort MeasurementStatusKey = 96;
      /// <summary>
      /// Attribute key whose column gives the descending default sort when no sort is set.
      /// </summary>
      private const ushort DefaultSortAttributeKey = 4;

      #region Fields

      private readonly NotificationCollection _Notifications;
      private readonly ISettingsService _SettingsService;
      private readonly ILoginRequestHandler _LoginRequestHandler;

      /// <summary>
      /// Backing flag for IsRunning; nothing in this class writes it except through the protected
      /// setter.
      /// </summary>
      private bool _IsRunning;

      private bool _MeasurementStatusEnabled;
      /// <summary>
      /// Starts as true, so statistics show as enabled until a binding or caller turns them off.
      /// </summary>
      private bool _MeasurementStatisticsEnabled = true;

      private GenericSearchCondition _ValueAttributeCondition;
      private double? _ElapsedTime;

      private bool _IsFetchingStatistics;
      private bool _MeasurementStatisticsAvailable;

      private bool _IsInitialized;
      /// <summary>
      /// Subscriptions for the delete and submit operations in progress. A new run disposes the
      /// previous one, and completion, error and Dispose release them as well.
      /// </summary>
      private IDisposable _DeleteSubscription;
      private IDisposable _SubmitSubscription;

      #endregion


      public MeasurementEditorViewModel( AbstractInspectionPlanModel model, ISettingsService settingsService, ILoginRequestHandler loginRequestHandler, TaskManagerViewModel taskManager, NotificationCollection notifications )
         : base( model, Entity.MeasurementValue )
      {
         // Adds grouping by the parent part's path next to the attribute-based groups, so
         // OnGroupsChanged may store the property name "Part.Path" as a group key.
         GroupingViewModel.CustomGroupDescriptions.Add( new NamedPropertyGroupDescription( ResourceHelper.Get<QdbResources>( "Part" ), "Part.Path" ) );
         TaskManager = taskManager;
         _SettingsService = settingsService ?? throw new ArgumentNullException( nameof( settingsService ) );
         _LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException( nameof( loginRequestHandler ) );
         _Notifications = notifications;
         // The table name given here is the key under which OnGroupsChanged saves the grouping and
         // RefreshColumns restores it.
         TableViewModel = new AttributeTableViewModel( "MeasurementEditorPane" );

         HistoryViewModel = new MeasurementHistoryViewModel();
         PropertyGridViewModel = new MeasurementsPropertyGridViewModel( model, this );
      }

      #region Events

      /// <summary>
      /// Raised after a submit or delete has completed on the server, so listeners can reload
      /// dependent data.
      /// </summary>
      public event EventHandler<EventArgs> MeasurementsChanged;

      #endregion

      #region Commands

      /// <summary>
      /// Each get returns a new RelayCommand whose CanExecute needs a current or selected item, a
      /// live connection and MeasurementStatusEnabled, which Refresh sets only when the status
      /// catalog exists.
      /// </summary>
      public ICommand BlockMeasurementsCommand
      {
         get
         {
            return new RelayCommand(
               () => UpdateMeasurementsStatus( GetSelection(), WellKnownCatalogEntries.Measurement.Status.Blocked ),
               () => ( CurrentItem != null || SelectedItems.Count > 0 ) && Model.IsConnected && MeasurementStatusEnabled );
         }
      }
      public ICommand ApproveMeasurementsCommand
      {
         get
         {
            return new RelayCommand(
               () => UpdateMeasurementsStatus( GetSelection(), WellKnownCatalogEntries.Measurement.Status.Approved ),
               () => ( CurrentItem != null || SelectedItems.Count > 0 ) && Model.IsConnected && MeasurementStatusEnabled );
         }
      }
      public ICommand DeleteMeasurementsCommand
      {
         get
         {
            return new RelayCommand(
               DeleteMeasurements,
               () => ( CurrentItem != null || SelectedItems.Count > 0 ) && Model.IsConnected );
         }
      }
      /// <summary>
      /// Enabled only while at least one item is dirty; a null Items list counts as having no
      /// changes because of the "== true" comparison.
      /// </summary>
      public ICommand SubmitChangesCommand
      {
         get
         {
            return new RelayCommand(
               ExecuteSubmitChanges,
               () => Items?.Any( m => m.SyncState == DataChange.Dirty ) == true );
         }
      }
      public ICommand DiscardChangesCommand
      {
         get
         {
            return new RelayCommand(
               DiscardChanges,
               () => Items?.Any( m => m.SyncState == DataChange.Dirty ) == true );
         }
      }
      public ICommand ShowMeasurementValuesCommand
      {
         get
         {
            return new RelayCommand(
               ShowValues,
               () => ( CurrentItem != null || SelectedItems.Count > 0 ) && Model.IsConnected );
         }
      }
      /// <summary>
      /// The parameter is the row to edit, and the command stays disabled when the model has no raw
      /// data model.
      /// </summary>
      public ICommand EditRawDataCommand
      {
         get
         {
            return new RelayCommand<MeasurementViewModel>(
               ExecuteEditRawData,
               m => m != null && Model.IsConnected && Model.RawDataModel != null );
         }
      }
      public ICommand ExportAsCsvCommand
      {
         get
         {
            return new RelayCommand(
              ExecuteExportAsCsv,
              () => Items?.Count > 0 );
         }
      }
      public ICommand ExportAsQdbCommand
      {
         get
         {
            return new RelayCommand(
              ExecuteExportAsQdb,
              () => CurrentItem != null || SelectedItems.Count > 0 );
         }
      }
      public ICommand ExportAsDfqCommand
      {
         get
         {
            return new RelayCommand( ExecuteExportAsDfq,
               () => CurrentItem != null || SelectedItems.Count > 0 );
         }
      }

      #endregion


      #region Properties

      public AttributeTableViewModel TableViewModel { get; }

      public MeasurementHistoryViewModel HistoryViewModel { get; }
      public MeasurementsPropertyGridViewModel PropertyGridViewModel { get; }

      public TaskManagerViewModel TaskManager { get; }

      public Entity EntityType
      {
         get { return Entity.MeasurementValue; }
      }

      public bool IsRunning
      {
         get { return _IsRunning; }
         protected set { Set( ref _IsRunning, value ); }
      }

      public bool IsFetchingStatistics
      {
         get { return _IsFetchingStatistics; }
         protected set { Set( ref _IsFetchingStatistics, value ); }
      }

      public bool MeasurementStatusEnabled
      {
         get { return _MeasurementStatusEnabled; }
         private set { Set( ref _MeasurementStatusEnabled, value ); }
      }
      public bool MeasurementStatisticsEnabled
      {
         get { return _MeasurementStatisticsEnabled; }
         set { Set( ref _MeasurementStatisticsEnabled, value ); }
      }
      /// <summary>
      /// Reads and writes the persisted configuration instead of a field. The setter saves only
      /// while connected, but it always raises PropertyChanged. So if the user switches to true
      /// while disconnected, the configuration stays false and the binding reads false again.
      /// Switching to true while connected also calls Refresh.
      /// </summary>
      public bool MeasurementStatisticsActive
      {
         get { return QdbConfiguration.Configuration.EnableMeasurementStatistics; }
         set
         {
            if( QdbConfiguration.Configuration.EnableMeasurementStatistics != value )
            {
               if( Model.IsConnected )
               {
                  QdbConfiguration.Configuration.EnableMeasurementStatistics = value;
                  QdbConfiguration.SaveConfiguration();
                  if( value == true )
                  {
                     Refresh();
                  }
               }
               RaisePropertyChanged( nameof( MeasurementStatisticsActive ) );
            }
         }
      }

      /// <summary>
      /// Wraps each SimpleMeasurement in a new MeasurementViewModel bound to the model. Assigning
      /// Items replaces the whole list, and OnItemsChanged then reloads the raw-data flags.
      /// </summary>
      public void SetMeasurements( IList<SimpleMeasurement> measurements )
      {
         Items = measurements.Select( m => new MeasurementViewModel( m, Model ) ).ToList();
      }

      /// <summary>
      /// A change to this value also raises PropertyChanged for MeasurementStatisticsActive, so
      /// bindings on the toggle are evaluated again.
      /// </summary>
      public bool MeasurementStatisticsAvailable
      {
         get { return _MeasurementStatisticsAvailable; }
         private set
         {
            if( Set( ref _MeasurementStatisticsAvailable, value ) )
            {
               RaisePropertyChanged( nameof( MeasurementStatisticsActive ) );
            }
         }
      }

      /// <summary>
      /// Passed on to the measurement values dialog opened by ShowValues.
      /// </summary>
      public GenericSearchCondition ValueAttributeCondition
      {
         get { return _ValueAttributeCondition; }
         set { Set( nameof( ValueAttributeCondition ), ref _ValueAttributeCondition, value ); }
      }

      public double? ElapsedTime
      {
         get { return _ElapsedTime; }
         set { Set( nameof( ElapsedTime ), ref _ElapsedTime, value ); }
      }

      public bool IsInitialized
      {
         get { return _IsInitialized; }
         protected set { Set( ref _IsInitialized, value ); }
      }

      #endregion

      #region Methods


      /// <summary>
      /// Opens the values view for the selection and passes the selected models, the current value
      /// condition and whether the connection is SQL Server. The view model is disposed as soon as
      /// RequestView returns.
      /// </summary>
      private void ShowValues()
      {
         var measurements = GetSelection();
         if( measurements == null || measurements.Length == 0 )
         {
            return;
         }

         using( var viewmodel = new MeasurementValuesViewModel( Model, _SettingsService, measurements.Select( m => m.Model ).ToList(), _LoginRequestHandler, ValueAttributeCondition, Model.Connection.ConnectionType == DatabaseConnectionType.SqlServer ) )
         {
            Messenger.RequestView( viewmodel, true, false );
         }
      }

      /// <summary>
      /// Loads raw-data flags for the given view models, or for all Items when none are given, on a
      /// pool thread. Each measurement is keyed by its raw-data target. Every target the raw data
      /// model reports is taken out of the dictionary and its view model is marked true. Whatever
      /// is left has no raw data and is set to false. Example: for items A, B and C where only B
      /// has raw data, B ends up true and A and C false.
      /// </summary>
      private void RefreshRawData( IEnumerable<MeasurementViewModel> measurements = null )
      {
         // Without a raw data model there is nothing to query, so the current flags stay as they
         // are.
         if( Model.RawDataModel == null )
         {
            return;
         }

         Task.Run(
            async () =>
            {
               var dict = new Dictionary<RawDataTargetEntity, MeasurementViewModel>( new RawDataTargetEntityComparer() );
               var viewModels = measurements ?? Items;
               if( viewModels == null )
               {
                  return;
               }

               foreach( var viewModel in viewModels )
               {
                  dict.AddValue( RawDataTargetEntity.CreateForMeasurement( viewModel.Model.Uuid ), viewModel );
               }

               foreach( var rawDataInfo in await Model.RawDataModel.GetRawDataInfoAsync( dict.Keys.ToArray(), true ) )
               {
                  var viewModel = dict.GetValue( rawDataInfo.Target );
                  if( viewModel != null )
                  {
                     dict.Remove( rawDataInfo.Target );
                     viewModel.HasRawData = true;
                  }
               }

               dict.Values.ForEach( v => v.HasRawData = false );
            } );
      }

      /// <summary>
      /// Saves the grouping under the table name in the form RefreshColumns reads back: the
      /// attribute key as text for attribute groups, otherwise the property path. Example: grouping
      /// by attribute 4 and then by part gives "4" and "Part.Path".
      /// </summary>
      protected override void OnGroupsChanged( EventArgs e )
      {
         base.OnGroupsChanged( e );
         TableColumnSettings.Settings.SetGroupCondition( TableViewModel.TableName, GroupingViewModel.Groups.Select( g => g.IsAttributeGroupDescription ? g.Key.ToString() : g.PropertyName ).ToArray() );
      }
      /// <summary>
      /// Sends every dirty item to the server in one UpdateMeasurements call and commits those view
      /// models only after the call succeeds. On failure they stay dirty and an error notification
      /// is shown.
      /// </summary>
      private void ExecuteSubmitChanges()
      {
         var changedViewModels = Items?.Where( m => m.SyncState == DataChange.Dirty ).ToArray();
         if( changedViewModels == null )
         {
            return;
         }

         var changedMeasurements = changedViewModels.Select( m => m.Model ).ToArray();
         // Drops the previous submit subscription before starting a new one, so only one result
         // handler is active at a time.
         _SubmitSubscription?.Dispose();
         _SubmitSubscription =
            Observable
             .FromAsync(
                () => TaskManager.RunWithoutCancellation(
                   n => Task.Run( async () =>
                   {
                      // Each operation opens its own quality database through the factory and
                      // disposes it when the update has finished.
                      using( IQualityDatabase ds = await Model.QualityDatabaseFactory.CreateQualityDatabaseAsync( Model.Connection, _LoginRequestHandler ) )
                      {
                         await ds.DataServiceRest.UpdateMeasurements( changedMeasurements );
                      }
                   } ), ResourceHelper.Get<MeasurementEditorViewModel>( "ApplyMeasurementChanges" ) ) )
             .ObserveOnDispatcher()
             .Subscribe(
                result =>
                {
                   foreach( var vm in changedViewModels )
                   {
                      vm.Commit();
                   }

                   // Submit and Discard depend on the dirty state, so WPF has to evaluate their
                   // CanExecute again after Commit.
                   CommandManager.InvalidateRequerySuggested();
                   _SubmitSubscription?.Dispose();
                   OnMeasurementsChanged();
                },
                ex =>
                {
                   _Notifications.Error( ResourceHelper.Get( typeof( QdbResources ), "UnableToUpdateMeasurements" ) + "\n\n" + ex.Message );
                   _SubmitSubscription?.Dispose();
                } );
      }
      /// <summary>
      /// Passes the items in their current view order (from GetView) to the history view.
      /// NavigateTo calls this, throttled, when the visible items change.
      /// </summary>
      public void RefreshMeasurementHistory()
      {
         HistoryViewModel.Initialize( GetView( Items, false ).OfType<MeasurementViewModel>().ToList() );
      }

      /// <summary>
      /// Reverts each dirty item to its last committed state locally, with no server call, then
      /// asks WPF to evaluate command states again.
      /// </summary>
      private void DiscardChanges()
      {
         Items?.Where( m => m.SyncState == DataChange.Dirty ).ForEach(
            vm =>
            {
               vm.Revert();
            } );
         CommandManager.InvalidateRequerySuggested();
      }

      /// <summary>
      /// Deletes the selected measurements on the server after a Yes/No confirmation whose default
      /// answer is No. Only after the server call succeeds are they removed from a copy of Items,
      /// which is then assigned back.
      /// </summary>
      private void DeleteMeasurements()
      {
         var viewmodels = GetSelection();
         if( viewmodels == null )
         {
            return;
         }

         // Collects the selection into a set, so a row that appears twice is deleted and counted
         // in the question only once.
         var measurements = new HashSet<MeasurementViewModel>();
         foreach( var viewmodel in viewmodels )
         {
            measurements.Add( viewmodel );
         }

         // An empty selection returns here without showing a dialog.
         if( measurements.Count <= 0 )
         {
            return;
         }

         string question = ResourceHelper.Format( typeof( QdbResources ), "AskDelMeasurements", measurements.Count );
         if( Messenger.ShowDialog( ResourceHelper.Get<QdbResources>( "AreYouSure" ), question, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxOptions.None, MessageBoxResult.No ) != MessageBoxResult.Yes )
         {
            return;
         }

         _DeleteSubscription?.Dispose();
         _DeleteSubscription =
            Observable
            .FromAsync(
                () => TaskManager.RunWithoutCancellation(
                   n => Task.Run( async () =>
                   {
                      using( IQualityDatabase ds = await Model.QualityDatabaseFactory.CreateQualityDatabaseAsync( Model.Connection, _LoginRequestHandler ) )
                      {
                         await ds.DataServiceRest.DeleteMeasurementsByUuid( measurements.Select( m => m.Uuid ).ToArray() );
                      }
                   } ), ResourceHelper.Get<MeasurementEditorViewModel>( "DeletingMeasurements" ) ) )
            .ObserveOnDispatcher()
            .Subscribe(
               result =>
               {
                  // Works on a copy and assigns it back as a new list instead of changing the
                  // existing Items list in place.
                  var changedItems = Items?.ToList();
                  if( changedItems == null )
                  {
                     return;
                  }

                  foreach( var measurement in measurements )
                  {
                     changedItems.Remove( measurement );
                  }

                  Items = changedItems;
                  OnMeasurementsChanged();
                  _DeleteSubscription?.Dispose();
               },
               ex =>
               {
                  _Notifications.Error( ResourceHelper.Get( typeof( QdbResources ), "OperationFailed" ) + "\n\n" + ex.Message );
                  _DeleteSubscription?.Dispose();
               } );
      }

      /// <summary>
      /// Sets the given status on each measurement through the status catalog. If the status
      /// attribute is not a catalog attribute, or its catalog has no entry for the status value
      /// (cast to short as the catalog key), nothing changes. The change stays on the view models
      /// until submit.
      /// </summary>
      private void UpdateMeasurementsStatus( ICollection<MeasurementViewModel> measurements, WellKnownCatalogEntries.Measurement.Status status )
      {
         if( !( Model.Configuration.GetDefinition( MeasurementStatusKey ) is CatalogAttributeDefinition attribute ) )
         {
            return;
         }

         var catalogEntry = Model.Catalogs[attribute.Catalog]?[(short)status];
         if( catalogEntry == null )
         {
            return;
         }

         foreach( var measurement in measurements )
         {
            measurement.SetStatus( catalogEntry );
         }
      }

      /// <summary>
      /// Opens the raw data editor for one measurement with import, export and deletion allowed.
      /// Afterwards it reloads the raw-data flag of only that measurement, so the table reflects
      /// what was changed in the editor.
      /// </summary>
      private void ExecuteEditRawData( MeasurementViewModel measurement )
      {
         if( Model.RawDataModel == null )
         {
            return;
         }

         var viewModel = new RawDataEditorViewModel( Model.RawDataModel, RawDataTargetEntity.CreateForMeasurement( measurement.Uuid ), measurement.Name, _Notifications, RawDataEditorModes.Import | RawDataEditorModes.Export | RawDataEditorModes.DeletingAllowed );
         Messenger.RequestView( viewModel, true, false );
         RefreshRawData( new[] { measurement } );
      }

      /// <summary>
      /// Virtual, so derived editors can react to a completed submit or delete before or instead of
      /// raising the event.
      /// </summary>
      protected virtual void OnMeasurementsChanged()
      {
         MeasurementsChanged?.Invoke( this, EventArgs.Empty );
      }

      /// <summary>
      /// Builds a table with six fixed columns followed by one column per attribute column, sorted
      /// by key and headed "K&lt;key&gt; &lt;description&gt;", then passes it to the Excel
      /// exporter. Rows follow the view order from GetView. Example: attribute columns 2 and 1
      /// become headers "K1 …" and "K2 …" in that order.
      /// </summary>
      private void ExecuteExportAsCsv()
      {
         DataTable dataTable = new DataTable();
         dataTable.Columns.Add( "Uuid", typeof( string ) );
         dataTable.Columns.Add( "RawData", typeof( bool ) );
         dataTable.Columns.Add( "StatusFlag", typeof( int ) );
         dataTable.Columns.Add( "ParentPart", typeof( string ) );
         dataTable.Columns.Add( "Created", typeof( DateTime ) );
         dataTable.Columns.Add( "LastModified", typeof( DateTime ) );

         // The attribute columns are sorted by key here, and the Select below uses the same array,
         // so each row's values line up with the headers.
         AttributeColumnViewModel[] columns = TableViewModel.Columns.OfType<AttributeColumnViewModel>().FilterNull().OrderBy( c => c.AttributeDefinition.Key ).ToArray();

         foreach( var column in columns )
         {
            dataTable.Columns.Add( string.Format( "K{0} {1}", column.AttributeDefinition.Key, column.AttributeDefinition.Description ), column.GetDataType() );
         }

         IEnumerable<MeasurementViewModel> viewModels = GetView( Items, false ).OfType<MeasurementViewModel>().ToList();
         foreach( var vm in viewModels )
         {
            List<object> values = new List<object>
            {
                vm.Uuid,
                vm.HasRawData,
                0,
                vm.Part.Path.ToString(),
                vm.Model.Created.ToLocalTime(),
                vm.Model.LastModified.ToLocalTime()
            };

            // An attribute the measurement has no value for becomes a null cell, since the indexer
            // result is checked with "?.".
            values.AddRange( columns.Select( column => vm[column.AttributeDefinition.Key]?.Value ) );
            dataTable.Rows.Add( values.ToArray() );
         }

         // Only export failures are caught, and they are shown as the base exception's message.
         try
         {
            ExcelExporter.Export( Messenger, dataTable );
         }
         catch( Exception ex )
         {
            _Notifications.Error( ex.GetBaseException().Message );
         }
      }

      private void ExecuteExportAsQdb()
      {
         BackupSelectedMeasurements( BackupType.QdbBackup );
      }

      private void ExecuteExportAsDfq()
      {
         BackupSelectedMeasurements( BackupType.DfqBackup );
      }

      /// <summary>
      /// Opens the backup dialog limited to the selected measurements. CanEditMeasurementInclusion
      /// is false so the dialog cannot widen the set. The parts are the distinct model parts of the
      /// selection, by path, and parts the model does not know are filtered out.
      /// </summary>
      private void BackupSelectedMeasurements( BackupType type )
      {
         var selectedMeasurements = GetSelection();
         var selectedMeasurementUuids = selectedMeasurements.Select( m => m.Uuid ).ToArray();

         var selectedParts = selectedMeasurements.Select( m => Model[m.Part.Uuid] ).FilterNull().Distinct().Select( p => p.Path ).ToArray();

         var backupSettings = new BackupViewModel( new BackupOptions(), Model.Connection, Model.QualityDatabaseFactory, type )
         {
            CanEditMeasurementInclusion = false,
            MeasurementsToBackup = selectedMeasurementUuids,
            PartsToBackup = selectedParts
         };

         backupSettings.ExportTitle = ResourceHelper.Get<QdbResources>( "ExportMeasurements" );

         Messenger.Send( new RequestViewMessage( backupSettings, null, true ) );
      }

      /// <summary>
      /// Marks the editor ready only while connected. Otherwise it clears readiness and statistics
      /// availability, and Refresh then does nothing except disable status editing.
      /// </summary>
      protected virtual void Initialize()
      {
         if( !Model.IsConnected )
         {
            IsInitialized = false;
            MeasurementStatisticsAvailable = false;
            return;
         }
         RefreshMeasurementStatisticsAvailable();

         IsInitialized = true;
      }

      /// <summary>
      /// Enables status editing when the status attribute is a catalog attribute whose catalog
      /// exists, then rebuilds the columns. Any exception is logged and shown as a notification
      /// instead of being thrown to the caller.
      /// </summary>
      protected virtual void Refresh()
      {
         if( !IsInitialized )
         {
            MeasurementStatusEnabled = false;
            return;
         }

         try
         {
            var attribute = Model.Configuration.GetDefinition( MeasurementStatusKey ) as CatalogAttributeDefinition;
            if( attribute != null && Model.Catalogs[attribute.Catalog] != null )
            {
               MeasurementStatusEnabled = true;
            }
            else
            {
               MeasurementStatusEnabled = false;
            }

            RefreshColumns();
         }
         catch( Exception e )
         {
            _Notifications?.Error( ResourceHelper.Get( typeof( MeasurementEditorViewModel ), "OperationFailed" ) + "\n\n" + e.GetBaseException().Message );
            Log.Error( e.GetBaseException().Message, e );
         }
      }

      /// <summary>
      /// Statistics count as available only with a connection and a parsable service version that
      /// is at least the fixed minimum version in the code. A missing version gives false.
      /// </summary>
      public void RefreshMeasurementStatisticsAvailable()
      {
         if( !Model.IsConnected || Model.ServiceInformation?.Version == null )
         {
            MeasurementStatisticsAvailable = false;
         }
         else
         {
            MeasurementStatisticsAvailable = new Version( Model.ServiceInformation.Version ) >= new Version( "6.2.6.0" );
         }
      }

      /// <summary>
      /// Rebuilds all table columns: first the two date columns, then the attribute columns in
      /// configured order. After that it restores the saved grouping and, if no sort is set, adds
      /// the default descending sort.
      /// </summary>
      private void RefreshColumns()
      {
         if( !Model.IsConnected )
         {
            return;
         }

         // Tells bindings to read Catalogs and Configuration again, since the columns below are
         // built from the current server configuration.
         RaisePropertyChanged( nameof( Catalogs ) );
         RaisePropertyChanged( nameof( Configuration ) );
         // Attributes in the configured list come first in that order, and keys the server no
         // longer defines are dropped. Every other attribute follows in server order. Example:
         // configured [4, 2] with attributes {1, 2, 4} gives 4, 2, 1.
         var attributeDisplayConfiguration = new List<AbstractAttributeDefinition>( Model.Configuration.MeasurementAttributes.Length );

         // get the custom order
         attributeDisplayConfiguration.AddRange( QdbConfiguration.Configuration.MeasurementTableAttributes.Select( attKey => Model.Configuration.MeasurementAttributes.FirstOrDefault( p => p.Key == attKey ) ).Where( attribute => attribute != null ) );

         // Now add the ones that are not part of the configuration to allow transparent proceeding.
         attributeDisplayConfiguration.AddRange( Model.Configuration.MeasurementAttributes.Where( att => !QdbConfiguration.Configuration.MeasurementTableAttributes.Contains( att.Key ) ) );

         // Both date columns show local time in the current UI culture's general format and give
         // null for rows that are not measurements.
         var columns = new List<DataGridColumnViewModel>
         {
               (DataGridColumnViewModel) new TableColumnViewModel (
                  "Created",
                  ResourceHelper.Get<MeasurementEditorViewModel>( "Created" ),
                  TableColumnType.Date,
                  TableColumnViewModel.DefaultExtractor, obj => (obj as MeasurementViewModel)?.Created.ToLocalTime(), date => date is DateTime? ? ( ( DateTime? )date ).Value.ToString( "G", CultureInfo.CurrentUICulture ) : null,
                  template: null,
                  canUserSort: true,
                  resizeMode: null,
                  textTrimming: TextTrimmingDirection.End )
                  {
                     Name = "Created",
                     CanUserReorder = true,
                     Description = ResourceHelper.Get<MeasurementEditorViewModel>( "Created" )
                  },
               (DataGridColumnViewModel) new TableColumnViewModel (
                  "LastModified",
                  ResourceHelper.Get<MeasurementEditorViewModel>( "LastAccess" ),
                  TableColumnType.Date,
                  TableColumnViewModel.DefaultExtractor, obj => (obj as MeasurementViewModel)?.LastModified.ToLocalTime(), date => date is DateTime? ? ( ( DateTime? )date ).Value.ToString( "G", CultureInfo.CurrentUICulture ) : null,
                  template: null,
                  canUserSort: true,
                  resizeMode: null,
                  textTrimming: TextTrimmingDirection.End )
                  {
                     Name = "LastAccess",
                     CanUserReorder = true,
                     Description = ResourceHelper.Get<MeasurementEditorViewModel>( "LastAccess" )
                  }
         };

         columns.AddRange( attributeDisplayConfiguration.Select( a => new AttributeColumnViewModel(a)));

         TableViewModel.Columns = columns;

         // Restores groups saved by OnGroupsChanged. A key that parses as ushort means an
         // attribute group, any other key a property path. Keys with no matching group are
         // skipped, and a missing stored list is treated as empty through AllowNull.
         foreach( string groupKey in TableViewModel.TableColumnSettings.GetGroupCondition( TableViewModel.TableName ).AllowNull() )
         {
            ushort id;
            if( ushort.TryParse( groupKey, out id ) )
            {
               var groupDescription = GroupingViewModel.AvailableGroups.FirstOrDefault( g => g.IsAttributeGroupDescription && g.Key == id );
               if( groupDescription != null )
               {
                  GroupingViewModel.CreateGroup( groupDescription );
               }
            }
            else
            {
               var groupDescription = GroupingViewModel.AvailableGroups.FirstOrDefault( g => !g.IsAttributeGroupDescription && g.PropertyName == groupKey );
               if( groupDescription != null )
               {
                  GroupingViewModel.CreateGroup( groupDescription );
               }
            }
         }

         // Keeps any sort already set. Otherwise it sorts descending by the default attribute
         // column, but only if that column is among the columns just built.
         if( SortingViewModel.SortDescriptions.IsEmpty() )
         {
            var valueColumn = TableViewModel.Columns
               .FirstOrDefault( c => (( c as AttributeColumnViewModel )?.AttributeDefinition.Key) == DefaultSortAttributeKey )
               as AttributeColumnViewModel;

            if( valueColumn != null )
            {
               SortingViewModel.SortDescriptions.Add(
                  new AttributeItemSortDescription(
                     new AttributeValueProviderComparer(
                        DefaultSortAttributeKey,
                        valueColumn.Extractor ),
                     ListSortDirection.Descending ) );
            }
         }
      }

      /// <summary>
      /// Starts reloading the raw-data flags for the new items before the base class handles the
      /// change.
      /// </summary>
      protected override void OnItemsChanged()
      {
         RefreshRawData();
         base.OnItemsChanged();
      }

      /// <summary>
      /// Comparers for the paths that are not attribute columns. Any other path returns null.
      /// </summary>
      public override IComparer<IAttributeValueProviderViewModel> GetComparer( string path )
      {
         switch( path )
         {
            case "ParentPart":
               return new MeasurementPathComparer();
            case "Statistics":
               return new MeasurementStatisticsComparer();
            case "StatusFlag":
               return new MeasurementStatusComparer();
            case "RawData":
               return new RawDataComparer();
            case "Created":
               return new CreatedComparer();
            case "LastModified":
               return new LastModifiedComparer();
         }

         return null;
      }

      /// <summary>
      /// Releases submit and delete handlers that are still waiting, so no result arrives on a
      /// disposed editor.
      /// </summary>
      public override void Dispose()
      {
         base.Dispose();
         _SubmitSubscription?.Dispose();
         _DeleteSubscription?.Dispose();
      }

      /// <summary>
      /// Activates the editor and reloads the history when the visible items change, throttled to
      /// 125 ms. A burst of changes then rebuilds the history once, on the dispatcher.
      /// </summary>
      public virtual bool NavigateTo()
      {
         Activate();


         Subscription.Add( Observable.FromEventPattern( this, "VisibleItemsChanged" ).Throttle( TimeSpan.FromMilliseconds( 125 ) ).ObserveOnDispatcher().Subscribe(
            e =>
            {
               RefreshMeasurementHistory();
            } ) );

         PropertyGridViewModel.NavigateTo();
         return true;
      }

      /// <summary>
      /// Only when closing and with dirty items does it ask Yes, No or Cancel. Yes starts the
      /// submission and carries on leaving, No leaves the edits in place and carries on, and Cancel
      /// returns false so the caller stays.
      /// </summary>
      public virtual bool NavigateFrom( bool closing )
      {
         if( closing )
         {
            // Ask to save changes before switching recource
            if( Items?.Any( m => m.SyncState == DataChange.Dirty ) == true )
            {
               var result = Messenger.ShowDialog( ResourceHelper.Get<MeasurementEditorViewModel>( "AreYouSure" ), ResourceHelper.Get<MeasurementEditorViewModel>( "SaveChanges" ), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxOptions.None, MessageBoxResult.None );
               switch( result )
               {
                  case MessageBoxResult.Yes:
                     {
                        ExecuteSubmitChanges();
                        break;
                     }
                  case MessageBoxResult.Cancel:
                     {
                        return false;
                     }
               }
            }
         }

         Deactivate();

         PropertyGridViewModel.NavigateFrom( closing );

         return true;
      }
      #endregion

      #region Helper Classes

      /// <summary>
      /// Orders by the parent part's path using the shared PathInformationComparer. Rows that are
      /// not measurements, or have no part, pass a null path to it.
      /// </summary>
      private class MeasurementPathComparer : IComparer<IAttributeValueProviderViewModel>
      {
         public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
         {
            var a = x as MeasurementViewModel;
            var b = y as MeasurementViewModel;

            return PathInformationComparer.Compare( a?.Part?.Path, b?.Part?.Path );
         }
      }

      /// <summary>
      /// Rows without statistics sort first and are equal to each other. Otherwise the
      /// out-of-tolerance share of the total count decides, and the out-of-warning share breaks
      /// ties. Example: 1 of 10 (0.1) sorts after 2 of 40 (0.05).
      /// </summary>
      private class MeasurementStatisticsComparer : IComparer<IAttributeValueProviderViewModel>
      {
         public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
         {
            var a = x as MeasurementViewModel;
            var b = y as MeasurementViewModel;

            if( !( a?.HasStatistics == true ) && !( b?.HasStatistics == true ) )
            {
               return 0;
            }

            if( !( a?.HasStatistics == true ) )
            {
               return -1;
            }

            if( !( b?.HasStatistics == true ) )
            {
               return 1;
            }

            var ace = a.InTolerance + a.OutOfWarning + a.OutOfTolerance;
            var bce = b.InTolerance + b.OutOfWarning + b.OutOfTolerance;

            var otr = ( (double)a.OutOfTolerance / (double)ace ).CompareTo( (double)b.OutOfTolerance / (double)bce );
            if( otr != 0 )
            {
               return otr;
            }

            return ( (double)a.OutOfWarning / (double)ace ).CompareTo( (double)b.OutOfWarning / (double)bce );
         }
      }

      /// <summary>
      /// Orders by the catalog key of the status value. Rows without a status value sort before
      /// rows that have one, and two rows without one are equal.
      /// </summary>
      private class MeasurementStatusComparer : IComparer<IAttributeValueProviderViewModel>
      {
         public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
         {
            var a = x as MeasurementViewModel;
            var b = y as MeasurementViewModel;

            var statusA = a?[MeasurementStatusKey] as CatalogAttributeValueViewModel;
            var statusB = b?[MeasurementStatusKey] as CatalogAttributeValueViewModel;

            if( (statusA?.ValueKey).HasValue != true && (statusB?.ValueKey).HasValue != true )
            {
               return 0;
            }

            if( (statusA?.ValueKey).HasValue != true )
            {
               return -1;
            }

            if( (statusB?.ValueKey).HasValue != true )
            {
               return 1;
            }

            return statusA.ValueKey.CompareTo( statusB.ValueKey );
         }
      }

      /// <summary>
      /// Rows whose raw-data flag has no value sort first. Otherwise false sorts before true,
      /// following bool's CompareTo.
      /// </summary>
      private class RawDataComparer : IComparer<IAttributeValueProviderViewModel>
      {
         public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
         {
            var a = x as MeasurementViewModel;
            var b = y as MeasurementViewModel;

            if( (a?.HasRawData).HasValue != true && (b?.HasRawData).HasValue != true )
            {
               return 0;
            }

            if( (a?.HasRawData).HasValue != true )
            {
               return -1;
            }

            if( (b?.HasRawData).HasValue != true )
            {
               return 1;
            }

            return a.HasRawData.CompareTo( b.HasRawData );
         }
      }

      /// <summary>
      /// A missing row counts as DateTime.MinValue and so sorts first. The comparison uses the
      /// stored value, not the local time shown in the column.
      /// </summary>
      private class CreatedComparer : IComparer<IAttributeValueProviderViewModel>
      {
         private static readonly DateTimeComparer Comparer = DateTimeComparer.Default;

         public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
         {
            var a = x as MeasurementViewModel;
            var b = y as MeasurementViewModel;
            var dateTimeA = a?.Created ?? DateTime.MinValue;
            var dateTimeB = b?.Created ?? DateTime.MinValue;
            return Comparer.Compare( dateTimeA, dateTimeB );
         }
      }

      /// <summary>
      /// Same rule as CreatedComparer, applied to LastModified: a missing row sorts first as
      /// DateTime.MinValue.
      /// </summary>
      private class LastModifiedComparer : IComparer<IAttributeValueProviderViewModel>
      {
         private static readonly DateTimeComparer Comparer = DateTimeComparer.Default;

         public int Compare( IAttributeValueProviderViewModel x, IAttributeValueProviderViewModel y )
         {
            var a = x as MeasurementViewModel;
            var b = y as MeasurementViewModel;

            var dateTimeA = a?.LastModified ?? DateTime.MinValue;
            var dateTimeB = b?.LastModified ?? DateTime.MinValue;
            return Comparer.Compare( dateTimeA, dateTimeB );
         }
      }

      #endregion
   }
}
