// Stand-in for the connection library: opens the in-memory database that the connection's URL names
// (a file: URL or path of the store file described in PiWeb.Api's Store/MemoryDatabase.cs).
using System;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public sealed class QualityDatabaseFactory : IQualityDatabaseFactory
	{
		public const int DefaultMaxUriLength = 8192;

		public static QualityDatabaseFactory Instance { get; } = new QualityDatabaseFactory();

		public IQualityDatabase CreateQualityDatabase( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int maxUriLength = DefaultMaxUriLength )
		{
			if( connection == null )
				throw new ArgumentNullException( nameof( connection ) );
			return new QualityDatabase( connection.GetUri(), loginRequestHandler, maxUriLength, DatabaseConnectionHelper.GetAuthenticationContainer( connection ) );
		}

		public Task<IQualityDatabase> CreateQualityDatabaseAsync( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int maxUriLength = DefaultMaxUriLength )
		{
			return Task.Run( () => CreateQualityDatabase( connection, loginRequestHandler, timeout, maxUriLength ) );
		}
	}
}
