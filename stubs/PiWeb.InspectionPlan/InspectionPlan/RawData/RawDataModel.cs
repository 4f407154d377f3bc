// Stand-in for the outside inspection plan library: reads and writes the raw data (files) of the entities through the raw data service of the model's connection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
	using RawData = Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData;

	public class RawDataModel
	{
		#region members

		private readonly IQualityDatabaseFactory _Factory;
		private readonly Func<DatabaseConnection> _Connection;
		private readonly Func<ILoginRequestHandler> _LoginRequestHandler;

		/// <summary>The raw data descriptions listed so far, per target entity.</summary>
		private readonly ConcurrentDictionary<RawDataTargetEntity, RawDataInformation[]> _Infos = new ConcurrentDictionary<RawDataTargetEntity, RawDataInformation[]>();

		#endregion

		#region constructors

		public RawDataModel( IQualityDatabaseFactory factory, Func<DatabaseConnection> connection, Func<ILoginRequestHandler> loginRequestHandler )
		{
			_Factory = factory;
			_Connection = connection;
			_LoginRequestHandler = loginRequestHandler;
		}

		#endregion

		#region methods

		/// <param name="entity">The entity whose raw data is listed.</param>
		/// <param name="useCache">Whether a list fetched before may answer.</param>
		/// <param name="cancellationToken">Cancels the request.</param>
		public Task<RawDataInformation[]> GetRawDataInfoAsync( RawDataTargetEntity entity, bool useCache, CancellationToken cancellationToken = default )
		{
			return GetRawDataInfoAsync( new[] { entity }, useCache, cancellationToken );
		}

		/// <summary>Lists the raw data of the entities; without <paramref name="useCache"/> given, a list fetched before may answer.</summary>
		public async Task<RawDataInformation[]> GetRawDataInfoAsync( RawDataTargetEntity[] entities, bool useCache = true, CancellationToken cancellationToken = default )
		{
			var missing = entities.Where( e => !useCache || !_Infos.ContainsKey( e ) ).Distinct().ToArray();
			if( missing.Length > 0 )
			{
				var infos = await Use( client => client.ListRawData( missing, cancellationToken ) ).ConfigureAwait( false );
				var byTarget = infos.ToLookup( i => i.Target );
				foreach( var target in missing )
					_Infos[ target ] = byTarget[ target ].ToArray();
			}
			return entities.SelectMany( e => _Infos.TryGetValue( e, out var infos ) ? infos : new RawDataInformation[ 0 ] ).ToArray();
		}

		public async Task<RawData> GetRawDataAsync( RawDataInformation info, CancellationToken cancellationToken = default )
		{
			var data = await Use( client => client.GetRawData( info, cancellationToken ) ).ConfigureAwait( false );
			return data == null ? null : new RawData( info, data );
		}

		public async Task<RawData[]> GetRawDataAsync( RawDataInformation[] infos, CancellationToken cancellationToken = default )
		{
			var result = new List<RawData>();
			foreach( var info in infos )
			{
				var rawData = await GetRawDataAsync( info, cancellationToken ).ConfigureAwait( false );
				if( rawData != null )
					result.Add( rawData );
			}
			return result.ToArray();
		}

		public Task<byte[]> GetRawDataThumbnailAsync( RawDataInformation info, CancellationToken cancellationToken = default )
		{
			return Use( client => client.GetRawDataThumbnail( info, cancellationToken ) );
		}

		public async Task WriteRawDataAsync( RawData[] rawData, CancellationToken cancellationToken = default )
		{
			foreach( var item in rawData )
			{
				await Use( async client =>
				{
					await client.CreateRawData( item.Information, item.Data, cancellationToken ).ConfigureAwait( false );
					return true;
				} ).ConfigureAwait( false );
				_Infos.TryRemove( item.Information.Target, out _ );
			}
		}

		private async Task<T> Use<T>( Func<IInternalRawDataServiceRestClient, Task<T>> request )
		{
			using( IQualityDatabase database = await _Factory.CreateQualityDatabaseAsync( _Connection(), _LoginRequestHandler() ).ConfigureAwait( false ) )
				return await request( database.RawDataServiceRest ).ConfigureAwait( false );
		}

		#endregion
	}
}
