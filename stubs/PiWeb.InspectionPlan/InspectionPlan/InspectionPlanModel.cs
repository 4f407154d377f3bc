// Stand-in for the outside inspection plan library: the inspection plan of a data service, fetched as it is read and kept in memory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class InspectionPlanModel : AbstractInspectionPlanModel
	{
		#region members

		private readonly EntityStore _Store = new EntityStore();
		private DatabaseConnection _Connection;
		private ILoginRequestHandler _LoginRequestHandler;
		private bool _IsConnected;
		private bool _AllFetched;
		private Api.DataService.Rest.Configuration _Configuration = new Api.DataService.Rest.Configuration();
		private CatalogCollection _Catalogs = new CatalogCollection();
		private ServiceInformation _ServiceInformation;
		private RawDataModel _RawDataModel;

		#endregion

		#region constructors

		public InspectionPlanModel( IQualityDatabaseFactory factory )
			: base( factory )
		{ }

		#endregion

		#region properties

		public override IInspectionPlanEntity this[ PathInformation path ]
		{
			get
			{
				if( path == null )
					return null;
				if( path.IsRoot )
					return _Store[ path ] ?? new SimpleInspectionPlanEntity( path, InspectionPlanEntity.Part );

				var entity = _Store[ path ];
				if( entity == null && CanFetch && _Store.GetChildren( path.ParentPath ) == null )
				{
					FetchChildren( path.ParentPath );
					entity = _Store[ path ];
				}
				return entity;
			}
		}

		public override IInspectionPlanEntity this[ Guid uuid ]
		{
			get
			{
				var entity = _Store[ uuid ];
				if( entity == null && CanFetch && !_AllFetched )
				{
					FetchAll();
					entity = _Store[ uuid ];
				}
				return entity;
			}
		}

		/// <summary>Whether a missing entity is fetched from the data service when it is read; otherwise only the fetched entities answer.</summary>
		public bool AutoFetch { get; set; } = true;

		public override DatabaseConnection Connection => _Connection;

		public override bool IsConnected => _IsConnected;

		public override Api.DataService.Rest.Configuration Configuration => _Configuration;

		public override CatalogCollection Catalogs => _Catalogs;

		public override ServiceInformation ServiceInformation => _ServiceInformation;

		public override RawDataModel RawDataModel => _RawDataModel ?? ( _RawDataModel = new RawDataModel( QualityDatabaseFactory, () => _Connection, () => _LoginRequestHandler ) );

		private bool CanFetch => AutoFetch && _IsConnected;

		/// <summary>Whether the characteristics are fetched besides the parts.</summary>
		protected virtual bool FetchCharacteristics => true;

		#endregion

		#region methods

		/// <summary>Sets the connection without connecting, as a loaded report names it.</summary>
		public void SetConnection( DatabaseConnection connection )
		{
			_Connection = connection;
		}

		public override void Connect( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler )
		{
			_Connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
			_LoginRequestHandler = loginRequestHandler;
			_Store.Clear();
			_AllFetched = false;
			try
			{
				using( var database = CreateDatabase() )
				{
					_ServiceInformation = database.DataServiceRest.GetServiceInformation().GetAwaiter().GetResult();
					_Configuration = database.DataServiceRest.GetConfiguration().GetAwaiter().GetResult() ?? new Api.DataService.Rest.Configuration();
					_Catalogs = new CatalogCollection( database.DataServiceRest.GetAllCatalogs().GetAwaiter().GetResult() );
				}
				_IsConnected = true;
			}
			catch
			{
				_IsConnected = false;
				throw;
			}
			finally
			{
				RaiseConnectionStateChanged();
				RaiseCatalogsChanged();
				RaiseItemsChanged( new PathEventArgs( PathInformation.Root ) );
				RaiseChanged();
			}
		}

		public override void Disconnect()
		{
			if( !_IsConnected )
				return;
			_IsConnected = false;
			RaiseConnectionStateChanged();
			RaiseChanged();
		}

		public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true )
		{
			parentPath = parentPath ?? PathInformation.Root;
			var children = _Store.GetChildren( parentPath );
			if( children == null && CanFetch )
			{
				FetchChildren( parentPath );
				children = _Store.GetChildren( parentPath );
			}
			children = children ?? new IInspectionPlanEntity[ 0 ];
			return sorted ? Sort( children ) : children;
		}

		public override InspectionPlanEntityChildrenState HasChildren( PathInformation parentPath )
		{
			var children = _Store.GetChildren( parentPath ?? PathInformation.Root );
			if( children == null )
				return InspectionPlanEntityChildrenState.Unknown;
			return children.Length > 0 ? InspectionPlanEntityChildrenState.HasChildren : InspectionPlanEntityChildrenState.NoChildren;
		}

		public override void FetchAll( CancelEventArgs e = null, bool recursive = true, params PathInformation[] paths )
		{
			if( !_IsConnected )
				return;
			if( paths == null || paths.Length == 0 )
				paths = new[] { PathInformation.Root };

			RaiseItemsFetching( new PathEventArgs( paths ) );
			using( var database = CreateDatabase() )
			{
				foreach( var path in paths )
				{
					if( e?.Cancel == true )
						break;
					Fetch( database, path, recursive ? ushort.MaxValue : (ushort)1, e );
				}
			}
			if( e?.Cancel != true && paths.Any( p => p.IsRoot ) && recursive )
				_AllFetched = true;
			RaiseItemsFetched( new PathEventArgs( paths ) );
		}

		public override Task RefreshCatalogues()
		{
			if( !_IsConnected )
				return Task.FromResult( 0 );
			return Task.Run( () =>
			{
				using( var database = CreateDatabase() )
					_Catalogs = new CatalogCollection( database.DataServiceRest.GetAllCatalogs().GetAwaiter().GetResult() );
				RaiseCatalogsChanged();
			} );
		}

		/// <summary>Forgets the characteristics of the part, so that they are fetched again; an unknown part makes the whole plan be fetched again.</summary>
		public void InvalidatePart( Guid partUuid )
		{
			var part = _Store[ partUuid ];
			if( part != null )
				_Store.ForgetChildren( part.Path );
			else
				_Store.ForgetChildren( PathInformation.Root );
			_AllFetched = false;
		}

		/// <summary>Fetches the entities below the parents of <paramref name="paths"/> again, so that new and changed entities show.</summary>
		public void Refresh( IEnumerable<PathInformation> paths )
		{
			var parents = paths.Where( p => p != null ).Select( p => p.ParentPath ?? PathInformation.Root ).Distinct().ToArray();
			FetchAll( null, false, parents );
			RaiseItemsChanged( new PathEventArgs( parents ) );
			RaiseChanged();
		}

		/// <summary>Fetches the parts and characteristics one level below <paramref name="parentPath"/>.</summary>
		private void FetchChildren( PathInformation parentPath )
		{
			RaiseItemsFetching( new PathEventArgs( parentPath ) );
			using( var database = CreateDatabase() )
				Fetch( database, parentPath, 1, null );
			RaiseItemsFetched( new PathEventArgs( parentPath ) );
		}

		/// <summary>Fetches the entities below <paramref name="path"/>, <paramref name="depth"/> levels deep, and marks the children of the fetched parents as known.</summary>
		private void Fetch( IQualityDatabase database, PathInformation path, ushort depth, CancelEventArgs e )
		{
			var client = database.DataServiceRest;
			var partPath = path.Type == InspectionPlanEntity.Part ? path : path.ParentPartPath;
			var items = new List<InspectionPlanBase>();
			var parts = path.Type == InspectionPlanEntity.Part
				? client.GetParts( path, null, depth, null, UseHistory ).GetAwaiter().GetResult().Where( p => p.Path != path ).ToArray()
				: new InspectionPlanPart[ 0 ];
			items.AddRange( parts );

			// the characteristics of the part (and of the parts below it whose children are asked for), as deep as asked below the path
			var characteristicParts = new[] { partPath }.Concat( parts.Where( p => p.Path.Count - path.Count < depth ).Select( p => p.Path ) );
			foreach( var part in FetchCharacteristics ? characteristicParts : Enumerable.Empty<PathInformation>() )
			{
				if( e?.Cancel == true )
					return;
				var characteristicDepth = depth == ushort.MaxValue ? ushort.MaxValue : (ushort)Math.Max( 1, path.Count - part.Count + depth );
				items.AddRange( client.GetCharacteristics( part, characteristicDepth, null, UseHistory ).GetAwaiter().GetResult().Where( c => c.Path.IsBelow( path ) && c.Path != path ) );
			}

			// parents first, so that each entity finds its parent
			foreach( var item in items.OrderBy( i => i.Path.Count ) )
				_Store.Add( new[] { ToEntity( item ) } );

			var parents = items.Where( i => i.Path.Count - path.Count < depth ).Select( i => i.Path ).Concat( new[] { path } );
			_Store.SetChildrenKnown( parents );
		}

		private IInspectionPlanEntity ToEntity( InspectionPlanBase item )
		{
			var attributes = AttributeConverter.Convert( item.Attributes, _Configuration ).Select( a => new KeyValuePair<ushort, object>( a.Key, ToCatalogEntry( a ) ) );
			var parent = item.Path.IsRoot ? null : _Store[ item.Path.ParentPath ];
			return new InspectionPlanModelItem( item.Uuid, item.Version, item.Timestamp, item.Comment, item.Path, item.Path.Type, attributes, parent );
		}

		/// <summary>The entry of a catalog attribute's catalog, the value itself where it names no entry.</summary>
		private object ToCatalogEntry( AttributeValue attribute )
		{
			if( attribute.Value is short index && _Configuration.GetDefinition( attribute.Key ) is CatalogAttributeDefinition definition )
				return _Catalogs[ definition.Catalog ]?[ index ] ?? attribute.Value;
			return attribute.Value;
		}

		private IQualityDatabase CreateDatabase()
		{
			return QualityDatabaseFactory.CreateQualityDatabase( _Connection, _LoginRequestHandler );
		}

		public void Serialize( IWritableNode node )
		{
			if( _Connection == null )
				return;
			node.PushNode( "Connection" );
			DatabaseConnectionSerializer.Serialize( node, _Connection );
			node.PopNode();
		}

		/// <summary>Reads the connection; the settings were written beside the model (see the caller), so <paramref name="piWebSettings"/> stays null.</summary>
		public void Deserialize( IReadableNode rootNode, out PiWebSettings piWebSettings )
		{
			piWebSettings = null;
			foreach( var node in rootNode.ReadNodes() )
			{
				if( node.Name == "Connection" )
					SetConnection( DatabaseConnectionSerializer.Deserialize( node.ReadNodes( "DatabaseConnection" ).FirstOrDefault() ) );
			}
		}

		#endregion
	}
}
