using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan
{
    /// <summary>
    /// Wraps an online model and an offline snapshot; every read is routed to whichever one State
    /// selects.
    /// </summary>
    public sealed class DataProviderInspectionPlanModel : AbstractInspectionPlanModel
    {
        #region Fields

        /// <summary>
        /// Starts Offline, so reads go to the snapshot until a connection succeeds.
        /// </summary>
        private DataProviderInspectionPlanModelState _State = DataProviderInspectionPlanModelState.Offline;

        #endregion

        public DataProviderInspectionPlanModel( IQualityDatabaseFactory factory )
            : base( factory )
        {
            OnlineModel = new InspectionPlanModel( factory );
            OfflineModel = new OfflineInspectionPlanModel( factory, false );

            // Only the offline model forwards events at first because it is the current model in
            // the starting state.
            RegisterEventForwarding( OfflineModel );
        }
        #region Properties

        /// <summary>
        /// Gets the entity for the path. Expects the entity to be available.
        /// </summary>
        /// <param name="path">The path of the entity.</param>
        /// <returns>The entity.</returns>
        public override IInspectionPlanEntity this[PathInformation path] => CurrentModel[path];

        /// <summary>
        /// Gets the entity for the path and the date. Expects the entity to be available.
        /// </summary>
        /// <param name="path">The path of the entity.</param>
        /// <param name="date">The date.</param>
        /// <returns>The entity.</returns>
        public override IInspectionPlanEntity this[PathInformation path, DateTime date] => CurrentModel[path, date];

        /// <summary>
        /// Gets the entity for the specified uuid. Expects the entity to be available.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <returns>The entity.</returns>
        public override IInspectionPlanEntity this[Guid uuid] => CurrentModel[uuid];

        /// <summary>
        /// Gets the entity for the specified UUID and the date. Expects the entity to be available.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <param name="date">The date.</param>
        /// <returns>The entity.</returns>
        public override IInspectionPlanEntity this[Guid uuid, DateTime date] => CurrentModel[uuid, date];

        public DataProviderInspectionPlanModelState State
        {
            get => _State;
            private set
            {
                if( _State == value )
                {
                    return;
                }

                // Forwarding is moved to the new current model, so listeners only ever receive
                // events from the model being read.
                UnregisterEventForwarding( CurrentModel );
                _State = value;
                RegisterEventForwarding( CurrentModel );
            }
        }

        public InspectionPlanModel OnlineModel { get; }

        public OfflineInspectionPlanModel OfflineModel { get; }

        /// <summary>
        /// Note that getting Connection always goes to the online model, whatever the state.
        /// </summary>
        private AbstractInspectionPlanModel CurrentModel => State == DataProviderInspectionPlanModelState.Offline ? OfflineModel : (AbstractInspectionPlanModel)OnlineModel;

        public override DatabaseConnection Connection => OnlineModel.Connection;
        /// <summary>
        /// False in Offline state unless the offline model reports itself connected, and always
        /// false while the online model has no connection.
        /// </summary>
        public override bool IsConnected => Connection is not null && CurrentModel.IsConnected;
        public override Configuration Configuration => CurrentModel.Configuration;
        public override CatalogCollection Catalogs => CurrentModel.Catalogs;
        public override RawDataModel RawDataModel => CurrentModel.RawDataModel;
        public override ServiceInformation ServiceInformation => CurrentModel.ServiceInformation;
        public override InterfaceVersionRange InterfaceVersionRange => CurrentModel.InterfaceVersionRange;

        public override InspectionPlanEntityComparer Comparer
        {
            get => CurrentModel.Comparer;
            // The comparer is written to both models so switching state keeps the same sort order.
            set => OfflineModel.Comparer = OnlineModel.Comparer = value;
        }

        public override bool UseHistory
        {
            get => CurrentModel.UseHistory;
            // Only the online model gets UseHistory; in Offline state the getter reads the
            // snapshot's value, which this setter never changes.
            set => OnlineModel.UseHistory = value;
        }

        #endregion

        #region Methods

        public override void Connect( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler )
        {
            ConnectWithFailover( connection, loginRequestHandler );
        }

        /// <summary>
        /// Règle d'exécution de connexion :
        /// 1 - état offline = connexion impossible, on ne fait rien
        /// 2 - état online = connexion réussi, on update l'état offline, on passe online, on envois les évenement de changements
        /// 3 - état online + exception en connexion = connexion impossible, on passe offline, on envois les évenements de changement
        /// </summary>
        private void ConnectWithFailover( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler = null )
        {
            // The snapshot is taken from the model being read, then the state switches to Offline,
            // so reads stay served while the connect call runs.
            try
            {
                // The snapshot is taken before connecting so data is still available if the
                // connection fails.
                OfflineModel.CreateSnapshotFrom( CurrentModel );
                State = DataProviderInspectionPlanModelState.Offline;
                OnlineModel.Connect( connection, loginRequestHandler );
                // The snapshot is dropped only after the connection succeeded.
                OfflineModel.Clear();
                State = DataProviderInspectionPlanModelState.Online;
                RaiseConnectionStateChanged();
                RaiseCatalogsChanged();
                RaiseItemsChanged( new PathEventArgs( PathInformation.Root ) );
                RaiseChanged();
            }
            catch
            {
                // On failure the state stays Offline with the snapshot, listeners are told, and
                // the exception is rethrown to the caller.
                State = DataProviderInspectionPlanModelState.Offline;
                RaiseConnectionStateChanged();
                RaiseChanged();
                throw;
            }
        }

        public override void Disconnect()
        {
            // Disconnect happens before the snapshot, so the snapshot copies the online model
            // after it has disconnected.
            OnlineModel.Disconnect();
            OfflineModel.CreateSnapshotFrom( CurrentModel );
            State = DataProviderInspectionPlanModelState.Offline;
        }

        public override bool IsCurrent( PathInformation path, uint version, DateTime timeStamp )
        {
            return CurrentModel.IsCurrent( path, version, timeStamp );
        }

        public override Task<IInspectionPlanEntity[]> GetChildrenAsync( PathInformation parentPath, bool sorted )
        {
            // Runs synchronously on the caller's thread; the returned task is already complete.
            return Task.FromResult( GetChildren( parentPath, sorted ) );
        }

        public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted )
        {
            return CurrentModel.GetChildren( parentPath, sorted );
        }

        public override InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath )
        {
            return CurrentModel.HasChildren( parentPath );
        }

        public override IEnumerable<IInspectionPlanEntity> EnumerateDescendants( PathInformation parentPath, EnumerationMode mode, bool sorted, bool includeParent = false )
        {
            return CurrentModel.EnumerateDescendants( parentPath, mode, sorted, includeParent );
        }

        public override void FetchAll( CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths )
        {
            CurrentModel.FetchAll( e, recursive, paths );
        }

        public override Task RefreshCatalogues()
        {
            return CurrentModel.RefreshCatalogues();
        }

        public override void FetchHistory( IEnumerable<PathInformation> paths )
        {
            CurrentModel.FetchHistory( paths );
        }

        private void OnAttributesChanged( object sender, AttributeEventArgs e ) => RaiseAttributesChanged( e );
        private void OnChanged( object sender, EventArgs e ) => RaiseChanged();
        private void OnConnectionStateChanged( object sender, EventArgs e ) => RaiseConnectionStateChanged();
        private void OnComparerChanged( object sender, EventArgs e ) => RaiseComparerChanged();
        private void OnItemsChanged( object sender, PathEventArgs e ) => RaiseItemsChanged( e );
        private void OnItemsFetched( object sender, PathEventArgs e ) => RaiseItemsFetched( e );
        private void OnItemsFetching( object sender, PathEventArgs e ) => RaiseItemsFetching( e );
        private void OnCatalogsChanged( object sender, EventArgs e ) => RaiseCatalogsChanged();

        private void RegisterEventForwarding( AbstractInspectionPlanModel model )
        {
            Notifier.AttachTo( model.Notifier );
            model.Changed += OnChanged;
            model.AttributesChanged += OnAttributesChanged;
            model.ItemsChanged += OnItemsChanged;
            model.ItemsFetching += OnItemsFetching;
            model.ItemsFetched += OnItemsFetched;
            model.ComparerChanged += OnComparerChanged;
            model.ConnectionStateChanged += OnConnectionStateChanged;
            model.CatalogsChanged += OnCatalogsChanged;
        }

        private void UnregisterEventForwarding( AbstractInspectionPlanModel model )
        {
            Notifier.DetachFrom( model.Notifier );
            model.Changed -= OnChanged;
            model.AttributesChanged -= OnAttributesChanged;
            model.ItemsChanged -= OnItemsChanged;
            model.ItemsFetching -= OnItemsFetching;
            model.ItemsFetched -= OnItemsFetched;
            model.ComparerChanged -= OnComparerChanged;
            model.ConnectionStateChanged -= OnConnectionStateChanged;
            model.CatalogsChanged -= OnCatalogsChanged;
        }
        #endregion

        #region ISerializable

        /// <summary>
        /// Serializes the data so that it can be loaded at a later time.
        /// </summary>
        public void Serialize( IWritableNode node )
        {
            // Only the online model is written; the offline snapshot is rebuilt from it on load.
            OnlineModel.Serialize( node );
        }

        /// <summary>
        /// De-serializes the structure.
        /// </summary>
        /// <param name="node">The current element.</param>
        /// <param name="piWebSettings">The pi web settings.</param>
        public void Deserialize( IReadableNode node, out PiWebSettings piWebSettings )
        {
            OnlineModel.Deserialize( node, out piWebSettings );
            // After loading, the model stays Offline on a snapshot of the loaded data until
            // Connect succeeds.
            OfflineModel.CreateSnapshotFrom( OnlineModel );
            State = DataProviderInspectionPlanModelState.Offline;
        } 
        #endregion

    }
}
