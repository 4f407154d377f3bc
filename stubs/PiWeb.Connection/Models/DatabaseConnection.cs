// Stand-in for the connection library: a named connection to a measurement database (here: the URL or path of an in-memory store file).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public class DatabaseConnection
	{
		#region constructors

		public DatabaseConnection()
		{ }

		public DatabaseConnection( DatabaseConnection other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof( other ) );
			Name = other.Name;
			DatabaseUrl = other.DatabaseUrl;
			OriginalDatabaseUrl = other.OriginalDatabaseUrl;
			ClientAuthenticationMode = other.ClientAuthenticationMode;
			RootPart = other.RootPart;
			IsTemporary = other.IsTemporary;
		}

		#endregion

		#region properties

		public string Name { get; set; }

		public string DatabaseUrl { get; set; }

		/// <summary>The URL that this connection was made from, when it points to a copy.</summary>
		public string OriginalDatabaseUrl { get; set; }

		public ClientAuthenticationMode ClientAuthenticationMode { get; set; }

		/// <summary>The part that the connection shows as its root; the whole inspection plan if null.</summary>
		public PathInformation RootPart { get; set; }

		public bool IsTemporary { get; set; }

		/// <summary>Whether the connection comes with the installation (like the default connection).</summary>
		public bool IsPredefined { get; protected set; }

		/// <summary>Whether the connection was found on the network.</summary>
		public bool IsAutoDiscovered { get; set; }

		/// <summary>The result of the last check of the connection.</summary>
		public DatabaseConnectionState LastKnownConnectionState { get; private set; } = DatabaseConnectionState.NotAccessible;

		/// <summary>Derived from the URL: file URLs are local, UNC paths remote with UNC, all others remote.</summary>
		public DatabaseConnectionType ConnectionType
		{
			get
			{
				if( string.IsNullOrEmpty( DatabaseUrl ) )
					return DatabaseConnectionType.Undefined;
				var uri = GetUri();
				if( uri.IsUnc )
					return DatabaseConnectionType.RemoteWithUnc;
				return uri.IsFile ? DatabaseConnectionType.Local : DatabaseConnectionType.Remote;
			}
		}

		#endregion

		#region methods

		/// <summary>The URL as an absolute URI; a plain path becomes a file URI.</summary>
		public Uri GetUri()
		{
			if( string.IsNullOrEmpty( DatabaseUrl ) )
				throw new InvalidOperationException( "The connection has no database URL." );
			return Uri.TryCreate( DatabaseUrl, UriKind.Absolute, out var uri ) ? uri : new Uri( Path.GetFullPath( DatabaseUrl ) );
		}

		/// <summary>Opens the database and reads its service information; an unreachable database is not accessible.</summary>
		public async Task<DatabaseConnectionState> CheckValidAsync( IQualityDatabaseFactory qualityDatabaseFactory, TimeSpan timeout, bool retry = false, ILoginRequestHandler loginRequestHandler = null, CancellationToken cancellationToken = default )
		{
			LastKnownConnectionState = await GetServiceInformationAsync( qualityDatabaseFactory, timeout, loginRequestHandler, cancellationToken ).ConfigureAwait( false ) != null
				? DatabaseConnectionState.Valid
				: DatabaseConnectionState.NotAccessible;
			return LastKnownConnectionState;
		}

		/// <summary>Checks the connection in the background and hands it to <paramref name="validationCallback"/> if it is valid.</summary>
		public void CheckValid( IQualityDatabaseFactory qualityDatabaseFactory, Action<DatabaseConnection> validationCallback, TimeSpan timeout, bool retry = false, ILoginRequestHandler loginRequestHandler = null )
		{
			Task.Run( async () =>
			{
				if( await CheckValidAsync( qualityDatabaseFactory, timeout, retry, loginRequestHandler ).ConfigureAwait( false ) == DatabaseConnectionState.Valid )
					validationCallback?.Invoke( this );
			} );
		}

		/// <summary>The service information of the database, or null if it cannot be reached.</summary>
		public async Task<ServiceInformation> GetServiceInformationAsync( IQualityDatabaseFactory qualityDatabaseFactory, TimeSpan timeout, ILoginRequestHandler loginRequestHandler = null, CancellationToken cancellationToken = default )
		{
			try
			{
				using( var database = await qualityDatabaseFactory.CreateQualityDatabaseAsync( this, loginRequestHandler, timeout ).ConfigureAwait( false ) )
					return await database.DataServiceRest.GetServiceInformation( cancellationToken ).ConfigureAwait( false );
			}
			catch( Exception e ) when( !( e is OperationCanceledException ) )
			{
				return null;
			}
		}

		/// <summary>The address where the database tells about itself: its URL, if it can be reached.</summary>
		public async Task<string> GetInformationUrlAsync( IQualityDatabaseFactory qualityDatabaseFactory, TimeSpan timeout )
		{
			return await GetServiceInformationAsync( qualityDatabaseFactory, timeout ).ConfigureAwait( false ) != null ? GetUri().AbsoluteUri : null;
		}

		/// <summary>The address of the data service endpoint: the database URL, if it can be reached.</summary>
		public async Task<string> GetEndpointUrlAsync( IQualityDatabaseFactory qualityDatabaseFactory, TimeSpan timeout )
		{
			return await GetServiceInformationAsync( qualityDatabaseFactory, timeout ).ConfigureAwait( false ) != null ? GetUri().AbsoluteUri : null;
		}

		/// <summary>Connections are the same if they lead to the same database (URL, sign-in mode and root part).</summary>
		public override bool Equals( object obj )
		{
			return obj is DatabaseConnection other
				&& string.Equals( DatabaseUrl, other.DatabaseUrl, StringComparison.OrdinalIgnoreCase )
				&& ClientAuthenticationMode == other.ClientAuthenticationMode
				&& RootPart == other.RootPart;
		}

		public override int GetHashCode() => ( DatabaseUrl?.ToLowerInvariant().GetHashCode() ?? 0 ) ^ (int)ClientAuthenticationMode;

		public override string ToString() => string.IsNullOrEmpty( Name ) ? DatabaseUrl : Name;

		#endregion
	}
}
