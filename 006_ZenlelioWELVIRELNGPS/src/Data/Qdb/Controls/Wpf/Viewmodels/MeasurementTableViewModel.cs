/*
 * Lets the user pick measurements from a table. It loads them through a handler delegate in a
 * background task, builds one server filter per search-criteria entry, and keeps the chosen
 * measurement Guids in a list that survives reloads. The constructor's first load returns early
 * because the handler is still null; after Initialize, loading starts through StartupCommand or a
 * change of MaximumMeasurements. Selected Guids that the normal filters miss are fetched
 * separately and marked Missing. Accept keeps the working selection as the new snapshot, Cancel
 * restores the snapshot, and both send a close message.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    #region usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.CommandWpf;
    using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.NGPS.Globals;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;
    using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
    using Zenlelio.WELVIREL.PiWeb.UI.Util;

    #endregion

    /// <summary>
    /// Class MeasurementTableViewModel.
    /// Implements the <see cref="AttributeItemProviderViewModelBase{MeasurementTableEntryViewModel}" />
    /// </summary>
    /// <seealso cref="AttributeItemProviderViewModelBase{MeasurementTableEntryViewModel}" />
    public class MeasurementTableViewModel : AttributeItemProviderViewModelBase<MeasurementTableEntryViewModel>
    {
        /// <summary>
        /// Backing field for <see cref="Columns" /> property.
        /// </summary>
        private ICollection<PiWeb.UI.Controls.DataGrid.DataGridColumnViewModel> _Columns;

        /// <summary>
        /// True when at least one selected Guid was not among the normal filter results and had to
        /// be fetched by Uuid.
        /// </summary>
        private bool _HasMissingMeasurements;

        /// <summary>
        /// The measurement handler
        /// </summary>
        private MeasurementHandler _MeasurementHandler;

        /// <summary>
        /// Backing field for <see cref="Order" /> property.
        /// </summary>
        private MeasurementOrder _Order;

        /// <summary>
        /// Backing field for <see cref="Running" /> property.
        /// </summary>
        private bool _Running;

        /// <summary>
        /// Additional search criteria, mainly for multimeasurement search criterias.
        /// </summary>
        private Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] _SearchCriteria;

        /// <summary>
        /// The measurement update task
        /// </summary>
        private BackgroundTask<IEnumerable<MeasurementTableEntryViewModel>> _UpdateMeasurementsTask;

        /// <summary>
        /// Used only for criteria entries that have no search description, and only when a join key
        /// is set.
        /// </summary>
        private MeasurementMergeCondition _MergeCondition = MeasurementMergeCondition.SameAttributeValue;

        /// <summary>
        /// When null, no merge attributes are put on the filter.
        /// </summary>
        private ushort? _JoinMeasurementsKey;

        /// <summary>
        /// Path of the merge master part; it is resolved to a part Uuid through the model indexer
        /// when the filter is built.
        /// </summary>
        private PathInformation _MergeMaster;

        /// <summary>
        /// Snapshot of the selection that Cancel restores; Accept and SelectMeasurements refresh
        /// it.
        /// </summary>
        private Guid[] _OriginalSelectedMeasurements = new Guid[ 0 ];

        /// <summary>
        /// Working selection, which outlives Items being replaced. Its order is either click order
        /// or view order, depending on UpdateSelectedMeasurements.
        /// </summary>
        private List<Guid> _InternalSelectedMeasurements = new List<Guid>();

        /// <summary>
        /// Requested result limit per filter; it is capped by MaxLastNValue when filters are built.
        /// </summary>
        private int _MaximumMeasurements = 100;

        private bool _CanSelectOrder = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementTableViewModel" /> class.
        /// </summary>
        public MeasurementTableViewModel( AbstractInspectionPlanModel model )
            : base( model, Entity.Measurement )
        {
            // The limit defaults to 32767, the 16-bit maximum, and is raised to int.MaxValue only
            // when the server reports 32-bit limit support.
            MaxLastNValue = short.MaxValue;

            FeatureSwitch inspectionPlanFS = FeatureSwitch.Analyze( model.Connection, model.ServiceInformation );
            if( inspectionPlanFS.MeasurementLimitResultInt32Support )
            {
                MaxLastNValue = int.MaxValue;
            }

            TableViewModel = new AttributeTableViewModel( "MeasurementTable" );
            Activate();

            // The task must exist before any UpdateMeasurements call, because that call runs it;
            // here UpdateMeasurements still returns early, since no handler has been given yet.
            CreateUpdateMeasurementsTask( model );
            UpdateColumns();
            UpdateMeasurements();

            // Reloads only after the value has stayed unchanged for 500 ms, so typing "250" causes
            // one reload rather than three. The reload runs on the dispatcher.
            Subscription.Add( this.ObserveProperty( () => MaximumMeasurements )
                                 .Throttle( TimeSpan.FromMilliseconds( 500 ) )
                                 .ObserveOnDispatcher()
                                 .Subscribe( o =>
                                             {
                                                 UpdateMeasurements();
                                             } ) );
        }

        /// <summary>
        /// A new command is built on every get; it can execute only while no load or column build
        /// is running.
        /// </summary>
        public ICommand AcceptCommand
        {
            get
            {
                return new RelayCommand( Accept, () => !Running );
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand( Cancel, () => !Running );
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return new RelayCommand( SelectAll, () => !Running );
            }
        }

        public ICommand StartupCommand
        {
            get
            {
                // Has no can-execute check; this is how the first load is started after
                // Initialize.
                return new RelayCommand( UpdateMeasurements );
            }
        }

        public int MaxLastNValue { get; }

        /// <summary>
        /// Gets the selected measurements.
        /// </summary>
        public Guid[] SelectedMeasurements
        {
            // Returns a copy, so callers cannot change the internal list.
            get { return _InternalSelectedMeasurements.ToArray(); }
        }

        /// <summary>
        /// Gets the columns.
        /// </summary>
        public ICollection<PiWeb.UI.Controls.DataGrid.DataGridColumnViewModel> Columns
        {
            get { return _Columns; }
            private set { Set( ref _Columns, value ); }
        }

        public bool Running
        {
            get { return _Running; }
            private set { Set( ref _Running, value ); }
        }

        /// <summary>
        /// Gets or sets the order rule.
        /// </summary>
        public MeasurementOrder Order
        {
            get { return _Order; }
            set
            {
                // Set returns true only when the value changed, so the selection order is rebuilt
                // only on a real change.
                if( Set( ref _Order, value ) )
                {
                    UpdateSelectedMeasurements();
                    base.OnSelectedItemsChanged();
                }
            }
        }

        public int MaximumMeasurements
        {
            get { return _MaximumMeasurements; }
            set { Set( ref _MaximumMeasurements, value ); }
        }

        public bool CanSelectOrder
        {
            get { return _CanSelectOrder; }
            set { Set( ref _CanSelectOrder, value ); }
        }

        public bool HasMissingMeasurements
        {
            get => _HasMissingMeasurements;
            private set
            {
                Set( ref _HasMissingMeasurements, value );
            }
        }

        public AttributeTableViewModel TableViewModel { get; }

        protected override void OnGroupsChanged( EventArgs e )
        {
            base.OnGroupsChanged( e );
            // Saves grouping: attribute groups are stored by their numeric key as text, other
            // groups by property name. UpdateColumns reads them back the same way.
            TableColumnSettings.Settings.SetGroupCondition( TableViewModel.TableName, GroupingViewModel.Groups.Select( g => g.IsAttributeGroupDescription ? g.Key.ToString() : g.PropertyName ).ToArray() );
        }

        /// <summary>
        /// Initializes the specified measurement handler.
        /// </summary>
        /// <param name="measurementHandler">The measurement handler.</param>
        /// <param name="searchCriteria">Additional search criteria for measurement data.</param>
        public void Initialize( MeasurementHandler measurementHandler, Tuple<PageDataBindingInformation, ISearchCriteriaDescription>[] searchCriteria = null, ushort? joinMeasurementsKey = null, MeasurementMergeCondition mergeCondition = MeasurementMergeCondition.SameAttributeValue, PathInformation mergeMaster = null )
        {
            // Only stores the values; no load happens until UpdateMeasurements runs.
            _MeasurementHandler = measurementHandler;
            _SearchCriteria = searchCriteria;
            _JoinMeasurementsKey = joinMeasurementsKey;
            _MergeCondition = mergeCondition;
            _MergeMaster = mergeMaster;
        }

        /// <summary>
        /// Updates the columns.
        /// </summary>
        private void UpdateColumns()
        {
            // Running also blocks the three dialog commands while the columns are built.
            Running = true;
            if( Model.IsConnected )
            {
                var measurementAttributes = new List<AbstractAttributeDefinition>( Model.Configuration.MeasurementAttributes.Length );

                // Configured attributes come first, in configured order, and configured keys the
                // model lacks are dropped. The remaining model attributes follow in model order,
                // e.g. config [4,2] with model [1,2,3,4] gives [4,2,1,3].
                measurementAttributes.AddRange( QdbConfiguration.Configuration.MeasurementTableAttributes.Select( attKey => Model.Configuration.MeasurementAttributes.FirstOrDefault( p => p.Key == attKey ) ).Where( attribute => attribute != null ) );
                measurementAttributes.AddRange( Model.Configuration.MeasurementAttributes.Where( att => !QdbConfiguration.Configuration.MeasurementTableAttributes.Contains( att.Key ) ) );

                Columns = new List<PiWeb.UI.Controls.DataGrid.DataGridColumnViewModel>( measurementAttributes.Select( a => new AttributeColumnViewModel( a, ".", false ) ) );
                // The Part group is inserted at index 0, so it heads the list of available groups.
                GroupingViewModel.AvailableGroups.Insert( 0, new NamedPropertyGroupDescription( ResourceHelper.Get<QdbResources>( "Part" ), "Part.Path" ) );
                // Restores the saved groups: keys that parse as ushort match attribute groups by
                // key, others match non-attribute groups by property name. Keys with no match are
                // skipped.
                foreach( string groupKey in TableViewModel.TableColumnSettings.GetGroupCondition( TableViewModel.TableName ).AllowNull() )
                {
                    if( ushort.TryParse( groupKey, out ushort key ) )
                    {
                        NamedPropertyGroupDescription group = GroupingViewModel.AvailableGroups.FirstOrDefault( g => g.IsAttributeGroupDescription && g.Key == key );
                        if( group != null )
                        {
                            this.GroupingViewModel.CreateGroup( group );
                        }
                    }
                    else
                    {
                        NamedPropertyGroupDescription group = GroupingViewModel.AvailableGroups.FirstOrDefault( g => !g.IsAttributeGroupDescription && g.PropertyName == groupKey );
                        if( group != null )
                        {
                            this.GroupingViewModel.CreateGroup( group );
                        }
                    }
                }
            }

            Running = false;
        }

        /// <summary>
        /// Creates the update measurements task.
        /// </summary>
        /// <param name="model">The model.</param>
        private void CreateUpdateMeasurementsTask( AbstractInspectionPlanModel model )
        {
            _UpdateMeasurementsTask = new BackgroundTask<IEnumerable<MeasurementTableEntryViewModel>>( ( n, t ) =>
            {
                var measurements = new List<SimpleMeasurement>();
                var filters = new List<MeasurementFilterAttributes>();

                // Builds one filter for each criteria entry; with no criteria, a single default
                // filter is used.
                if( _SearchCriteria != null && _SearchCriteria.Length > 0 )
                {
                    foreach( Tuple<PageDataBindingInformation, ISearchCriteriaDescription> criteria in _SearchCriteria )
                    {
                        MeasurementFilterAttributes filter;

                        Guid[] partUuids = null;
                        if( criteria.Item1 != null && criteria.Item1.Count > 0 )
                        {
                            // Parts come from the entry's data binding; they are applied to the
                            // filter after it is built.
                            partUuids = criteria.Item1.ParentPartsFromDataBinding.Select( entity => entity.Uuid ).ToArray();
                        }

                        ISearchCriteriaDescription searchCriteriaDescription = criteria.Item2;
                        if( searchCriteriaDescription is object )
                        {
                            // Works on a clone, so clearing the specific-Uuid search does not
                            // change the caller's description.
                            ISearchCriteriaDescription copy = (ISearchCriteriaDescription)searchCriteriaDescription.Clone();
                            if( copy.SpecificSelection is object )
                            {
                                copy.SpecificSelection.SpecificMeasUuidSearch = null;
                            }
                            filter = copy.CreateMeasurementFilterAttributes( Model, _MeasurementHandler, partUuids );
                        }
                        else
                        {
                            bool attributesEnabled = FeatureSwitch.ContainsFeature( model?.ServiceInformation, "MergeAttributes" );
                            bool conditionsEnabled = FeatureSwitch.ContainsFeature( model?.ServiceInformation, "MergeConditions" );
                            // Merging needs the MergeAttributes feature. The SamePartSerial
                            // condition also needs MergeConditions; without it, no merge is done.
                            bool noMerge = !attributesEnabled || (!conditionsEnabled && _MergeCondition == MeasurementMergeCondition.SamePartSerial);
                            filter = new MeasurementFilterAttributes();
                            if( !noMerge && _JoinMeasurementsKey is object )
                            {
                                filter.MergeAttributes = new ushort[] { _JoinMeasurementsKey.Value };
                                filter.MergeCondition = _MergeCondition;
                                if( _MergeMaster is object )
                                {
                                    // Yields null if the path does not resolve to a part.
                                    filter.MergeMasterPart = model?[ _MergeMaster ]?.Uuid;
                                }
                            }
                        }

                        // Bound parts replace whatever part Uuids the filter already had.
                        if( partUuids != null && partUuids.Length > 0 )
                        {
                            filter.PartUuids = partUuids;
                        }

                        filters.Add( filter );
                    }
                }
                else
                {
                    filters.Add( new MeasurementFilterAttributes() );
                }

                foreach( var filter in filters )
                {
                    // Negative or too-large limits are clamped to min(MaximumMeasurements,
                    // MaxLastNValue). For example, with MaximumMeasurements 100, a limit of -1
                    // becomes 100 and a limit of 50 stays 50. A limit of 0 is kept and skips the
                    // block below.
                    int maxLastN = Math.Min( MaximumMeasurements, MaxLastNValue );
                    if( filter.LimitResult < 0 || filter.LimitResult > maxLastN )
                    {
                        filter.LimitResult = maxLastN;
                    }
                    if( filter.LimitResult > 0 )
                    {
                        filter.RequestedMeasurementAttributes.AllAttributes = AllAttributeSelection.None;
                        filter.RequestedMeasurementAttributes.AllAttributesSpecified = true;
                        // Sorting descending by attribute 4 decides which entries the limit keeps.
                        filter.OrderBy = new[] { new Order( 4, OrderDirection.Descending, Entity.Measurement ) };
                    }
                    measurements.AddRange( _MeasurementHandler( filter, true ) );
                }

                // Starts with every selected Guid and removes each one that was returned; whatever
                // is left was not returned by the filters.
                var missingMeasurements = new HashSet<Guid>( _InternalSelectedMeasurements );
                if( _InternalSelectedMeasurements.Count > 0 )
                {
                    foreach( SimpleMeasurement measurement in measurements )
                    {
                        missingMeasurements.Remove( measurement.Uuid );
                    }
                }
                if( missingMeasurements.Count > 0 )
                {
                    // Fetches the remaining selected measurements directly by Uuid, with no limit
                    // (-1) and no search condition.
                    MeasurementFilterAttributes filter = new MeasurementFilterAttributes()
                    {
                        LimitResult = -1,
                        RequestedMeasurementAttributes =
                        {
                            AllAttributes = AllAttributeSelection.None,
                            AllAttributesSpecified = true,
                        },
                        OrderBy = new[] { new Order( 4, OrderDirection.Descending, Entity.Measurement ) },
                        MeasurementUuids = missingMeasurements.ToArray(),
                        SearchCondition = null
                    };
                    measurements.AddRange( this._MeasurementHandler( filter, false ) );
                }

                HasMissingMeasurements = missingMeasurements.Count > 0;

                // Filters can overlap, so duplicates are removed by Uuid. The Select is lazy:
                // entry view models are created when UpdateMeasurements calls ToList.
                return measurements.Distinct( m => m.Uuid ).Select( m => { return new MeasurementTableEntryViewModel( m, Model, missingMeasurements.Contains( m.Uuid ) ); } );
            }, true );
        }

        private void SetSelectedItems( IEnumerable<MeasurementTableEntryViewModel> items )
        {
            // Replaces the whole set with notifications suspended. It then calls the base handler
            // directly, bypassing the override, so the Guid list is not rebuilt from the visible
            // items and Guids without a loaded row are kept.
            SelectedItems.SuspendNotification();
            SelectedItems.SetItems( items );
            SelectedItems.ResumeNotification( false );
            base.OnSelectedItemsChanged();
            if( SelectedItems.Any() )
            {
                // Scrolls the first selected row into view without moving focus.
                Messenger.Send( new ScrollIntoViewMessage( SelectedItems.First() ) { FocusItem = false } );
            }
        }

        protected override void OnVisibleItemsChanged()
        {
            if( _InternalSelectedMeasurements.Count > 0 )
            {
                // Reapplies the stored selection to the newly visible items. Guids with no
                // matching loaded item are dropped from the grid selection but stay in the list.
                SetSelectedItems( _InternalSelectedMeasurements.Select( guid => Items?.FirstOrDefault( m => m.Uuid == guid ) ).FilterNull() );
            }

            base.OnVisibleItemsChanged();
        }

        /// <summary>
        /// Updates the measurements.
        /// </summary>
        private void UpdateMeasurements()
        {
            // Nothing loads before Initialize gives a handler or while the model is disconnected.
            if( _MeasurementHandler is null || !Model.IsConnected )
            {
                return;
            }
            Running = true;

            // The continuation runs on the captured synchronization context, so Items and the
            // selection change there. A faulted or cancelled load leaves an empty table.
            _UpdateMeasurementsTask.RunAsync().ContinueWith( task =>
                                                             {
                                                                 if( task.IsFaulted || task.IsCanceled )
                                                                 {
                                                                     Items = new List<MeasurementTableEntryViewModel>();
                                                                 }
                                                                 else
                                                                 {
                                                                     Items = task.Result.ToList();
                                                                 }

                                                                 // Restores the selection after Items changes, while
                                                                 // Running is still true, so the override ignores
                                                                 // selection changes raised by the swap.
                                                                 SetSelectedItems( _InternalSelectedMeasurements.Select( guid => Items?.FirstOrDefault( m => m.Uuid == guid ) ).FilterNull() );
                                                                 Running = false;
                                                             }, TaskScheduler.FromCurrentSynchronizationContext() );
        }

        /// <summary>
        /// Selects the measurements by Guid
        /// </summary>
        /// <param name="guids">List of measurement guids that should be selected</param>
        public void SelectMeasurements( IReadOnlyCollection<Guid> guids )
        {
            // Null clears the selection. While a load runs, applying it to the grid is left to the
            // load's continuation.
            _InternalSelectedMeasurements.Clear();
            if( guids != null )
            {
                _InternalSelectedMeasurements.AddRange( guids );
                if( !Running )
                {
                    SetSelectedItems( _InternalSelectedMeasurements.Select( guid => Items?.FirstOrDefault( m => m.Uuid == guid ) ).FilterNull() );
                }
            }
            // The snapshot is refreshed even when the grid was not updated, so a later Cancel
            // returns to this selection.
            _OriginalSelectedMeasurements = _InternalSelectedMeasurements.ToArray();
        }

        protected override void OnSelectedItemsChanged()
        {
            // Selection changes during a load or column build are ignored, so replacing Items
            // cannot wipe the stored Guids.
            if( !Running )
            {
                UpdateSelectedMeasurements();
                base.OnSelectedItemsChanged();
            }
        }

        private void UpdateSelectedMeasurements()
        {
            // Selection order keeps the order in which items were selected. Any other order sorts
            // them by position in the current view.
            if( Order == MeasurementOrder.Selection && CanSelectOrder )
            {
                _InternalSelectedMeasurements = SelectedItems.Select( m => m.Uuid ).ToList();
            }
            else
            {
                _InternalSelectedMeasurements = SelectedItems.OrderBy( i => ItemsViewSource.IndexOf( i ) ).Select( m => m.Uuid ).ToList();
            }
        }

        private void Accept()
        {
            // Commits the working selection as the new snapshot before closing.
            _OriginalSelectedMeasurements = _InternalSelectedMeasurements.ToArray();

            MessengerInstance.Send( new CloseViewMessage( true ) );
        }

        private void Cancel()
        {
            // Restores the snapshot and notifies observers through the base handler, not the
            // override, so the restored Guids are not rebuilt from the grid.
            _InternalSelectedMeasurements.Clear();
            _InternalSelectedMeasurements.AddRange( _OriginalSelectedMeasurements );
            base.OnSelectedItemsChanged();
            MessengerInstance.Send( new CloseViewMessage( false ) );
        }

        private void SelectAll()
        {
            // Selects every loaded item in Items.
            SelectedItems.Clear();
            SelectedItems.AddRange( Items );
        }
    }
}
