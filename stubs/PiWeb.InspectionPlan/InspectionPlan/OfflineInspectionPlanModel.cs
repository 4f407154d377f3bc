// Stand-in for the outside inspection plan library: an inspection plan held in memory, a snapshot of another model or entities of its own, without a data service.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class OfflineInspectionPlanModel : AbstractInspectionPlanModel
	{
		#region members

		private readonly EntityStore _Store = new EntityStore();
		private readonly bool _IsConnected;
		private Api.DataService.Rest.Configuration _Configuration = new Api.DataService.Rest.Configuration();
		private CatalogCollection _Catalogs = new CatalogCollection();
		private ServiceInformation _ServiceInformation;

		#endregion

		#region constructors

		/// <param name="factory">The factory of the data service clients.</param>
		/// <param name="isConnected">Whether the model counts as connected, as a model of local entities beside a connected one does.</param>
		public OfflineInspectionPlanModel( IQualityDatabaseFactory factory, bool isConnected )
			: base( factory )
		{
			_IsConnected = isConnected;
		}

		#endregion

		#region properties

		public override IInspectionPlanEntity this[ PathInformation path ] => path != null && path.IsRoot ? _Store[ path ] ?? new SimpleInspectionPlanEntity( path, InspectionPlanEntity.Part ) : _Store[ path ];

		public override IInspectionPlanEntity this[ Guid uuid ] => _Store[ uuid ];

		public override bool IsConnected => _IsConnected;

		public override Api.DataService.Rest.Configuration Configuration => _Configuration;

		public override CatalogCollection Catalogs => _Catalogs;

		public override ServiceInformation ServiceInformation => _ServiceInformation;

		#endregion

		#region methods

		public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true )
		{
			var children = _Store.GetChildren( parentPath ?? PathInformation.Root ) ?? new IInspectionPlanEntity[ 0 ];
			return sorted ? Sort( children ) : children;
		}

		public override InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath )
		{
			return _Store.GetChildren( parentPath ?? PathInformation.Root )?.Length > 0 ? InspectionPlanEntityChildrenState.HasChildren : InspectionPlanEntityChildrenState.NoChildren;
		}

		/// <summary>Takes over all entities, the configuration and the catalogs of <paramref name="model"/>.</summary>
		public void CreateSnapshotFrom( AbstractInspectionPlanModel model )
		{
			if( model == null || ReferenceEquals( model, this ) )
				return;

			// a connected model fetches what it does not hold yet; a disconnected one gives what it holds
			var entities = model.EnumerateDescendants( PathInformation.Root, EnumerationMode.All, false ).ToArray();
			_Store.Clear();
			Store( entities );
			_Configuration = model.Configuration ?? new Api.DataService.Rest.Configuration();
			_Catalogs = model.Catalogs ?? new CatalogCollection();
			_ServiceInformation = model.ServiceInformation;
			Comparer = model.Comparer;
			RaiseCatalogsChanged();
			RaiseItemsChanged( new PathEventArgs( PathInformation.Root ) );
			RaiseChanged();
		}

		/// <summary>Adds the entities; all children are known in memory.</summary>
		private void Store( IEnumerable<IInspectionPlanEntity> entities )
		{
			_Store.Add( entities );
			var all = _Store.All;
			_Store.SetChildrenKnown( all.Select( e => e.Path ).Concat( all.Select( e => e.Path.ParentPath ) ).Concat( new[] { PathInformation.Root } ).Where( p => p != null ).Distinct() );
		}

		public void Clear()
		{
			_Store.Clear();
			_Configuration = new Api.DataService.Rest.Configuration();
			_Catalogs = new CatalogCollection();
			RaiseItemsChanged( new PathEventArgs( PathInformation.Root ) );
			RaiseChanged();
		}

		public void Serialize( IWritableNode node )
		{
			foreach( var entity in _Store.All.OrderBy( e => e.Path.Count ) )
			{
				node.PushNode( "Entity" );
				new SimpleInspectionPlanEntity( entity ).Serialize( node );
				node.PopNode();
			}
		}

		public void Deserialize( IReadableNode node )
		{
			_Store.Clear();
			Store( node.ReadNodes().Where( n => n.Name == "Entity" ).Select( SimpleInspectionPlanEntity.Deserialize ).ToArray() );
			RaiseItemsChanged( new PathEventArgs( PathInformation.Root ) );
			RaiseChanged();
		}

		#endregion
	}
}
