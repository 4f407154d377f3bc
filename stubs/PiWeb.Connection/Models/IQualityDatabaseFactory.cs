// Stand-in for the connection library: opens the services of the database that a connection names.
using System;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public interface IQualityDatabaseFactory
	{
		IQualityDatabase CreateQualityDatabase( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int maxUriLength = QualityDatabaseFactory.DefaultMaxUriLength );

		Task<IQualityDatabase> CreateQualityDatabaseAsync( DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int maxUriLength = QualityDatabaseFactory.DefaultMaxUriLength );
	}
}
