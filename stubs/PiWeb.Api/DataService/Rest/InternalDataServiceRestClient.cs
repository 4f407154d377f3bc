// Stand-in for the data-service client library: answers every query by filtering the in-memory store
// that the server URI names (see Store/MemoryDatabase.cs); changes go to that store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public class InternalDataServiceRestClient : IInternalDataServiceRestClient
	{
		#region members

		private readonly MemoryDatabase _Database;

		#endregion

		#region constructors

		/// <summary>
		/// The login handler and the maximum URI length are only stored and never read, and every
		/// call works on the in-memory store that the URI names; the library's client instead sends
		/// each call to that server as an HTTP request.
		/// </summary>
		public InternalDataServiceRestClient( Uri serverUri, ILoginRequestHandler loginRequestHandler = null, int maxUriLength = 8192 )
		{
			ServerUri = serverUri ?? throw new ArgumentNullException( nameof( serverUri ) );
			LoginRequestHandler = loginRequestHandler;
			MaxUriLength = maxUriLength;
			_Database = MemoryDatabase.Open( serverUri );
		}

		#endregion

		#region properties

		public Uri ServerUri { get; }

		public ILoginRequestHandler LoginRequestHandler { get; }

		public int MaxUriLength { get; }

		#endregion

		#region methods

		/// <summary>
		/// Each call runs to its end at once under the store's lock, and the token is checked only
		/// before it starts, whereas the library's client awaits an HTTP request that the token can
		/// still cancel.
		/// </summary>
		private Task<T> Run<T>( Func<T> query, CancellationToken cancellationToken )
		{
			cancellationToken.ThrowIfCancellationRequested();
			lock( _Database.Lock )
				return Task.FromResult( query() );
		}

		private Task Run( Action change, CancellationToken cancellationToken ) => Run( () =>
		{
			change();
			return true;
		}, cancellationToken );

		public Task<ServiceInformation> GetServiceInformation( CancellationToken cancellationToken = default ) => Run( () => _Database.ServiceInformation, cancellationToken );

		public Task<Configuration> GetConfiguration( CancellationToken cancellationToken = default ) => Run( () => _Database.Configuration, cancellationToken );

		public Task<Catalog[]> GetAllCatalogs( CancellationToken cancellationToken = default ) => Run( () => _Database.Catalogs.ToArray(), cancellationToken );

		/// <summary>
		/// withHistory is ignored in this stub, so only the current state of each part comes back,
		/// unlike the library, where true also returns the part's earlier versions.
		/// </summary>
		public Task<IEnumerable<InspectionPlanPart>> GetParts( PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default )
		{
			return Run( () =>
			{
				var parts = _Database.Entities.OfType<InspectionPlanPart>();
				if( partUuids != null && partUuids.Length > 0 )
					return Select( parts.Where( p => partUuids.Contains( p.Uuid ) ), requestedPartAttributes );
				var root = partPath ?? PathInformation.Root;
				var maxDepth = depth ?? 1;
				return Select( parts.Where( p => p.Path.IsBelow( root ) && p.Path.Count - root.Count <= maxDepth ), requestedPartAttributes );
			}, cancellationToken );
		}

		/// <summary>
		/// As with parts, withHistory is ignored here, while the library returns the
		/// characteristics' version history when it is true.
		/// </summary>
		public Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristics( PathInformation partPath = null, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null, bool withHistory = false, CancellationToken cancellationToken = default )
		{
			return Run( () =>
			{
				var part = partPath ?? PathInformation.Root;
				var maxDepth = depth ?? 1;
				return Select( _Database.Entities.OfType<InspectionPlanCharacteristic>().Where( c => c.Path.ParentPartPath == part && c.Path.Count - part.Count <= maxDepth ), requestedCharacteristicAttributes );
			}, cancellationToken );
		}

		private static IEnumerable<T> Select<T>( IEnumerable<T> entities, AttributeSelector selector ) where T : InspectionPlanBase, new()
		{
			return entities.Select( e =>
			{
				var copy = new T { Uuid = e.Uuid, Path = e.Path, Comment = e.Comment, Version = e.Version, Timestamp = e.Timestamp, Attributes = selector?.Apply( e.Attributes ) ?? e.Attributes };
				if( copy is InspectionPlanPart part )
					part.CharChangeDate = ( (InspectionPlanPart)(InspectionPlanBase)e ).CharChangeDate;
				return copy;
			} ).ToArray();
		}

		// CreateParts, UpdateParts, CreateCharacteristics and UpdateCharacteristics are for the writable inspection plan model.
		public Task CreateParts( InspectionPlanPart[] parts, CancellationToken cancellationToken = default ) => Run( () => Create( parts ), cancellationToken );

		public Task UpdateParts( InspectionPlanPart[] parts, CancellationToken cancellationToken = default ) => Run( () => Update( parts ), cancellationToken );

		public Task CreateCharacteristics( InspectionPlanCharacteristic[] characteristics, CancellationToken cancellationToken = default ) => Run( () => Create( characteristics ), cancellationToken );

		public Task UpdateCharacteristics( InspectionPlanCharacteristic[] characteristics, CancellationToken cancellationToken = default ) => Run( () => Update( characteristics ), cancellationToken );

		private void Create<T>( T[] entities ) where T : InspectionPlanBase, new()
		{
			foreach( var entity in entities ?? new T[ 0 ] )
			{
				if( _Database.Entities.Any( e => e.Uuid == entity.Uuid || e.Path == entity.Path ) )
					throw new InvalidOperationException( $"The entity {entity.Path} exists already." );
				_Database.Entities.Add( new T { Uuid = entity.Uuid, Path = entity.Path, Comment = entity.Comment, Attributes = entity.Attributes ?? new Attribute[ 0 ], Timestamp = DateTime.UtcNow } );
			}
		}

		private void Update<T>( T[] entities ) where T : InspectionPlanBase
		{
			foreach( var entity in entities ?? new T[ 0 ] )
			{
				var stored = _Database.Entities.OfType<T>().FirstOrDefault( e => e.Uuid == entity.Uuid ) ?? throw new InvalidOperationException( $"The entity {entity.Uuid} does not exist." );
				stored.Path = entity.Path ?? stored.Path;
				stored.Comment = entity.Comment;
				stored.Attributes = entity.Attributes ?? new Attribute[ 0 ];
				stored.Version++;
				stored.Timestamp = DateTime.UtcNow;
			}
		}

		public Task<IEnumerable<SimpleMeasurement>> GetMeasurements( PathInformation partPath = null, MeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default )
		{
			return Run( () => (IEnumerable<SimpleMeasurement>)MeasurementQuery.Find( _Database, partPath, filter ).Select( m => CopyMeasurement( new SimpleMeasurement(), m, filter ) ).ToArray(), cancellationToken );
		}

		public Task<IEnumerable<DataMeasurement>> GetMeasurementValues( PathInformation partPath = null, MeasurementValueFilterAttributes filter = null, CancellationToken cancellationToken = default )
		{
			return Run( () => (IEnumerable<DataMeasurement>)MeasurementQuery.Find( _Database, partPath, filter ).Select( m =>
			{
				var copy = CopyMeasurement( new DataMeasurement(), m, filter );
				copy.Characteristics = m.Characteristics
					.Where( c => filter?.CharacteristicsUuidList == null || filter.CharacteristicsUuidList.Contains( c.Uuid ) )
					.Select( c => new DataCharacteristic { Uuid = c.Uuid, Path = c.Path, Version = c.Version, Timestamp = c.Timestamp, Value = c.Value == null ? null : new DataValue( filter?.RequestedValueAttributes?.Apply( c.Value.Attributes ) ?? c.Value.Attributes ) } )
					.ToArray();
				return copy;
			} ).ToArray(), cancellationToken );
		}

		private T CopyMeasurement<T>( T copy, DataMeasurement source, MeasurementFilterAttributes filter ) where T : SimpleMeasurement
		{
			copy.Uuid = source.Uuid;
			copy.PartUuid = source.PartUuid;
			copy.Created = source.Created;
			copy.LastModified = source.LastModified;
			copy.Attributes = filter?.RequestedMeasurementAttributes?.Apply( source.Attributes ) ?? source.Attributes;
			if( filter?.Statistics == MeasurementStatistics.Detailed )
				copy.Status = MeasurementQuery.Statuses( _Database, source );
			return copy;
		}

		private static T CopyMeasurement<T>( T copy, SimpleMeasurement source ) where T : SimpleMeasurement
		{
			copy.Uuid = source.Uuid;
			copy.PartUuid = source.PartUuid;
			copy.Created = source.Created;
			copy.LastModified = source.LastModified;
			copy.Attributes = source.Attributes;
			return copy;
		}

		public Task<string[]> GetDistinctMeasurementAttributeValues( ushort key, PathInformation partPath = null, DistinctMeasurementFilterAttributes filter = null, CancellationToken cancellationToken = default )
		{
			return Run( () => MeasurementQuery.Find( _Database, partPath, filter ).Select( m => m.GetAttributeValue( key ) ).Where( v => v != null ).Distinct().ToArray(), cancellationToken );
		}

		public Task CreateMeasurementValues( DataMeasurement[] measurements, CancellationToken cancellationToken = default )
		{
			return Run( () =>
			{
				foreach( var measurement in measurements ?? new DataMeasurement[ 0 ] )
				{
					if( _Database.Measurements.Any( m => m.Uuid == measurement.Uuid ) )
						throw new InvalidOperationException( $"The measurement {measurement.Uuid} exists already." );
					CheckPart( measurement.PartUuid );
					var now = DateTime.UtcNow;
					var stored = CopyMeasurement( new DataMeasurement(), measurement );
					stored.Created = now;
					stored.LastModified = now;
					stored.Characteristics = CopyValues( measurement.Characteristics );
					_Database.Measurements.Add( stored );
				}
			}, cancellationToken );
		}

		public Task UpdateMeasurements( SimpleMeasurement[] measurements, CancellationToken cancellationToken = default )
		{
			return Run( () =>
			{
				foreach( var measurement in measurements ?? new SimpleMeasurement[ 0 ] )
				{
					var stored = Find( measurement.Uuid );
					stored.PartUuid = measurement.PartUuid;
					stored.Attributes = measurement.Attributes ?? new Attribute[ 0 ];
					stored.LastModified = DateTime.UtcNow;
				}
			}, cancellationToken );
		}

		public Task UpdateMeasurementValues( DataMeasurement[] measurements, CancellationToken cancellationToken = default )
		{
			return Run( () =>
			{
				foreach( var measurement in measurements ?? new DataMeasurement[ 0 ] )
				{
					var stored = Find( measurement.Uuid );
					stored.PartUuid = measurement.PartUuid;
					stored.Attributes = measurement.Attributes ?? new Attribute[ 0 ];
					stored.Characteristics = CopyValues( measurement.Characteristics );
					stored.LastModified = DateTime.UtcNow;
				}
			}, cancellationToken );
		}

		public Task DeleteMeasurementsByUuid( Guid[] measurementUuids, CancellationToken cancellationToken = default )
		{
			return Run( () =>
			{
				var uuids = new HashSet<Guid>( measurementUuids ?? new Guid[ 0 ] );
				_Database.Measurements.RemoveAll( m => uuids.Contains( m.Uuid ) );
				_Database.RawData.RemoveAll( r => r.Target.Entity == RawDataService.Rest.RawDataEntity.Measurement && Guid.TryParse( r.Target.Uuid, out var uuid ) && uuids.Contains( uuid )
					|| r.Target.Entity == RawDataService.Rest.RawDataEntity.Value && Guid.TryParse( r.Target.Uuid.Split( '|' )[ 0 ], out var measurementUuid ) && uuids.Contains( measurementUuid ) );
			}, cancellationToken );
		}

		private DataMeasurement Find( Guid uuid ) => _Database.Measurements.FirstOrDefault( m => m.Uuid == uuid ) ?? throw new InvalidOperationException( $"The measurement {uuid} does not exist." );

		private void CheckPart( Guid partUuid )
		{
			if( !_Database.Entities.Any( e => e is InspectionPlanPart && e.Uuid == partUuid ) )
				throw new InvalidOperationException( $"The part {partUuid} does not exist." );
		}

		/// <summary>Copies values; each must name an existing characteristic, whose path is filled in.</summary>
		private DataCharacteristic[] CopyValues( DataCharacteristic[] values )
		{
			return ( values ?? new DataCharacteristic[ 0 ] ).Select( v =>
			{
				var characteristic = _Database.Entities.FirstOrDefault( e => e is InspectionPlanCharacteristic && e.Uuid == v.Uuid ) ?? throw new InvalidOperationException( $"The characteristic {v.Uuid} does not exist." );
				return new DataCharacteristic { Uuid = v.Uuid, Path = characteristic.Path, Version = characteristic.Version, Timestamp = characteristic.Timestamp, Value = new DataValue( v.Value?.Attributes ) };
			} ).ToArray();
		}

		/// <summary>
		/// Dispose does nothing in this stub, while the library's client releases the HTTP client
		/// it holds.
		/// </summary>
		public void Dispose()
		{ }

		#endregion
	}
}
