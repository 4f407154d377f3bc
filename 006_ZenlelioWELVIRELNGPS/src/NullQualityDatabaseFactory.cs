using System;
using System.Threading.Tasks;
using QdbInterfaces;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Factory for when no database is available: it opens no database and returns null.
	/// </summary>
	public sealed class NullQualityDatabaseFactory : IQualityDatabaseFactory
	{
		/// <summary>Shared instance; the factory has no state.</summary>
		public static IQualityDatabaseFactory Instance { get; } = new NullQualityDatabaseFactory();

		public IQualityDatabase CreateQualityDatabase(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int maxUriLength = QualityDatabaseFactory.DefaultMaxUriLength)
		{
			return null;
		}

		public Task<IQualityDatabase> CreateQualityDatabaseAsync(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, TimeSpan? timeout = null, int maxUriLength = QualityDatabaseFactory.DefaultMaxUriLength)
		{
			return Task.FromResult<IQualityDatabase>(null);
		}
	}
}
