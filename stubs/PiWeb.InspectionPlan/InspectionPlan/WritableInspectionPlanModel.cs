// Stand-in for the outside inspection plan library: an inspection plan model that collects changes of attributes and writes them, and new entities, to the data service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class WritableInspectionPlanModel : DecoratedInspectionPlanModel
	{
		#region members

		private readonly InspectionPlanModel _Model;
		private readonly object _Lock = new object();

		/// <summary>The changed attribute values per entity; null removes a value.</summary>
		private readonly Dictionary<PathInformation, Dictionary<ushort, object>> _Changes = new Dictionary<PathInformation, Dictionary<ushort, object>>();

		private ILoginRequestHandler _LoginRequestHandler;

		#endregion

		#region constructors

		public WritableInspectionPlanModel( IQualityDatabaseFactory factory )
			: this( new InspectionPlanModel( factory ), null )
		{ }

		/// <summary>Writes the changes of entities of <paramref name="model"/>, signing in with <paramref name="loginRequestHandler"/>.</summary>
		public WritableInspectionPlanModel( InspectionPlanModel model, ILoginRequestHandler loginRequestHandler )
			: base( model )
		{
			_Model = model;
			_LoginRequestHandler = loginRequestHandler;
		}

		#endregion

		#region properties

		public override IInspectionPlanEntity this[ PathInformation path ] => Apply( _Model[ path ] );

		public override IInspectionPlanEntity this[ PathInformation path, DateTime date ] => Apply( _Model[ path, date ] );

		public override IInspectionPlanEntity this[ Guid uuid ] => Apply( _Model[ uuid ] );

		public override IInspectionPlanEntity this[ Guid uuid, DateTime date ] => Apply( _Model[ uuid, date ] );

		/// <summary>Whether the data service keeps the versions of the entities, so that a change asks for a change log; this data service keeps none.</summary>
		public bool Versioning => false;

		public bool HasChanges
		{
			get
			{
				lock( _Lock )
					return _Changes.Count > 0;
			}
		}

		#endregion

		#region methods

		public override void Connect( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler )
		{
			_LoginRequestHandler = loginRequestHandler;
			RevertChanges();
			base.Connect( connection, loginRequestHandler );
		}

		public override IInspectionPlanEntity[] GetChildren( PathInformation parentPath, bool sorted = true )
		{
			return _Model.GetChildren( parentPath, sorted ).Select( Apply ).ToArray();
		}

		/// <summary>Changes an attribute of the entity; a value equal to the stored one undoes the change.</summary>
		public void SetAttributeValue( IInspectionPlanEntity entity, ushort key, object value )
		{
			var path = entity.Path;
			var stored = _Model[ path ]?[ key ];
			lock( _Lock )
			{
				if( !_Changes.TryGetValue( path, out var changes ) )
					_Changes[ path ] = changes = new Dictionary<ushort, object>();
				if( Equals( stored, value ) || stored == null && value as string == string.Empty )
					changes.Remove( key );
				else
					changes[ key ] = value;
				if( changes.Count == 0 )
					_Changes.Remove( path );
			}
			RaiseAttributesChanged( new AttributeEventArgs( new[] { path }, new[] { key } ) );
			RaiseChanged();
		}

		public bool IsChanged( PathInformation path, ushort key )
		{
			lock( _Lock )
				return path != null && _Changes.TryGetValue( path, out var changes ) && changes.ContainsKey( key );
		}

		public ushort[] GetChangedAttributeKeys()
		{
			lock( _Lock )
				return _Changes.Values.SelectMany( c => c.Keys ).Distinct().OrderBy( k => k ).ToArray();
		}

		public void RevertChanges()
		{
			PathInformation[] paths;
			lock( _Lock )
			{
				paths = _Changes.Keys.ToArray();
				_Changes.Clear();
			}
			if( paths.Length == 0 )
				return;
			RaiseAttributesChanged( new AttributeEventArgs( paths, new ushort[ 0 ] ) );
			RaiseChanged();
		}

		/// <summary>Discards the changes of the entity at <paramref name="path"/>.</summary>
		public void RevertChanges( PathInformation path )
		{
			bool removed;
			lock( _Lock )
				removed = path != null && _Changes.Remove( path );
			if( !removed )
				return;
			RaiseAttributesChanged( new AttributeEventArgs( new[] { path }, new ushort[ 0 ] ) );
			RaiseChanged();
		}

		/// <summary>Writes all changes to the data service.</summary>
		public void CommitChanges( VersionInfo versionInfo )
		{
			CommitChangesAsync( PathInformation.Root, versionInfo, true ).GetAwaiter().GetResult();
		}

		/// <summary>Writes the changes of the entity at <paramref name="path"/>, and with <paramref name="recursive"/> of those below it, to the data service.</summary>
		public async Task CommitChangesAsync( PathInformation path, VersionInfo versionInfo, bool recursive )
		{
			PathInformation[] paths;
			lock( _Lock )
				paths = _Changes.Keys.Where( p => recursive ? p.IsBelow( path ) : p == path ).ToArray();
			if( paths.Length == 0 )
				return;

			var entities = paths.Select( p => this[ p ] ).Where( e => e != null ).ToArray();
			using( IQualityDatabase database = await QualityDatabaseFactory.CreateQualityDatabaseAsync( Connection, _LoginRequestHandler ).ConfigureAwait( false ) )
			{
				var parts = entities.Where( e => e.Type == InspectionPlanEntity.Part ).Select( e => ToItem( new InspectionPlanPart(), e ) ).ToArray();
				var characteristics = entities.Where( e => e.Type != InspectionPlanEntity.Part ).Select( e => ToItem( new InspectionPlanCharacteristic(), e ) ).ToArray();
				if( parts.Length > 0 )
					await database.DataServiceRest.UpdateParts( parts ).ConfigureAwait( false );
				if( characteristics.Length > 0 )
					await database.DataServiceRest.UpdateCharacteristics( characteristics ).ConfigureAwait( false );
			}

			lock( _Lock )
			{
				foreach( var committed in paths )
					_Changes.Remove( committed );
			}
			_Model.Refresh( paths );
		}

		/// <summary>Writes a new part or characteristic to the data service; <see cref="RefreshParts"/> shows it.</summary>
		public Task Add( IInspectionPlanEntity entity, VersionInfo versionInfo )
		{
			return Task.Run( () =>
			{
				using( var database = QualityDatabaseFactory.CreateQualityDatabase( Connection, _LoginRequestHandler ) )
				{
					if( entity.Type == InspectionPlanEntity.Part )
						database.DataServiceRest.CreateParts( new[] { ToItem( new InspectionPlanPart(), entity ) } ).GetAwaiter().GetResult();
					else
						database.DataServiceRest.CreateCharacteristics( new[] { ToItem( new InspectionPlanCharacteristic(), entity ) } ).GetAwaiter().GetResult();
				}
			} );
		}

		/// <summary>Fetches the parts at <paramref name="paths"/> and their siblings again.</summary>
		public void RefreshParts( IEnumerable<PathInformation> paths )
		{
			_Model.Refresh( paths );
		}

		/// <summary>The entity with its changed attributes.</summary>
		private IInspectionPlanEntity Apply( IInspectionPlanEntity entity )
		{
			if( entity == null )
				return null;
			Dictionary<ushort, object> changes;
			lock( _Lock )
			{
				if( !_Changes.TryGetValue( entity.Path, out changes ) )
					return entity;
				changes = new Dictionary<ushort, object>( changes );
			}
			var changed = new SimpleInspectionPlanEntity( entity );
			foreach( var change in changes )
				changed[ change.Key ] = change.Value;
			return changed;
		}

		private static T ToItem<T>( T item, IInspectionPlanEntity entity ) where T : InspectionPlanBase
		{
			item.Uuid = entity.Uuid == Guid.Empty ? Guid.NewGuid() : entity.Uuid;
			item.Path = entity.Path;
			item.Comment = entity.Comment;
			item.Attributes = AttributeConverter.Convert( entity.GetAllAttributes() );
			return item;
		}

		#endregion
	}
}
