// Stand-in for the raw-data client library: answers from the in-memory store that the server URI names (see Store/MemoryDatabase.cs).
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	public class InternalRawDataServiceRestClient : IInternalRawDataServiceRestClient
	{
		private readonly MemoryDatabase _Database;

		/// <summary>
		/// This stub ignores loginRequestHandler and maxUriLength and sends no requests; the
		/// library client authenticates through the handler and keeps its request URIs within that
		/// length.
		/// </summary>
		public InternalRawDataServiceRestClient( Uri serverUri, ILoginRequestHandler loginRequestHandler = null, int maxUriLength = 8192 )
		{
			ServerUri = serverUri ?? throw new ArgumentNullException( nameof( serverUri ) );
			_Database = MemoryDatabase.Open( serverUri );
		}

		public Uri ServerUri { get; }

		public Task<RawDataInformation[]> ListRawData( RawDataTargetEntity[] targets, CancellationToken cancellationToken = default )
		{
			cancellationToken.ThrowIfCancellationRequested();
			lock( _Database.Lock )
			{
				var wanted = ( targets ?? new RawDataTargetEntity[ 0 ] ).ToArray();
				return Task.FromResult( _Database.RawData.Where( r => wanted.Contains( r.Target ) ).Select( r => r.Information ).OrderBy( i => i.Target.Uuid ).ThenBy( i => i.Key ).ToArray() );
			}
		}

		public Task<byte[]> GetRawData( RawDataInformation information, CancellationToken cancellationToken = default )
		{
			cancellationToken.ThrowIfCancellationRequested();
			lock( _Database.Lock )
				return Task.FromResult( _Database.RawData.FirstOrDefault( r => Equals( r.Target, information?.Target ) && r.Key == information.Key )?.Data );
		}

		/// <summary>The store keeps no thumbnails.</summary>
		public Task<byte[]> GetRawDataThumbnail( RawDataInformation information, CancellationToken cancellationToken = default ) => Task.FromResult<byte[]>( null );

		public Task CreateRawData( RawDataInformation information, byte[] data, CancellationToken cancellationToken = default )
		{
			if( information?.Target == null )
				throw new ArgumentNullException( nameof( information ) );
			cancellationToken.ThrowIfCancellationRequested();
			lock( _Database.Lock )
			{
				if( !information.KeySpecified )
					information.Key = _Database.RawData.Where( r => Equals( r.Target, information.Target ) ).Select( r => r.Key ).DefaultIfEmpty( 0 ).Max() + 1;
				var now = DateTime.UtcNow;
				if( information.Created == default )
					information.Created = now;
				information.LastModified = now;
				_Database.AddRawData( information, data ?? new byte[ 0 ] );
			}
			return Task.FromResult( true );
		}

		/// <summary>
		/// Disposing frees nothing in this stub, whereas the library client releases its HTTP
		/// connection here.
		/// </summary>
		public void Dispose()
		{ }
	}
}
