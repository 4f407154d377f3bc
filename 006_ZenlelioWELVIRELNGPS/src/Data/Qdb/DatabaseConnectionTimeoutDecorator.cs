/*
 * Convenience overloads for connection checks and service queries that supply
 * DatabaseConnectionTimeouts.DefaultTestTimeout. Each forwards the call to the same-named
 * extension that takes an explicit timeout. They add no logic of their own, so retry, callback and
 * login-handler behaviour is that of the target overloads.
 */
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class DatabaseConnectionTimeoutDecorator
	{
		public static void CheckValid(this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory,
			System.Action<DatabaseConnection> validationCallback,
			bool retry = false,
			ILoginRequestHandler loginRequestHandler = null)
		{
			// The timeout goes between the callback and retry, which selects the overload with a
			// TimeSpan parameter instead of calling this one again.
			connection.CheckValid(qualityDatabaseFactory,
				validationCallback,
				DatabaseConnectionTimeouts.DefaultTestTimeout,
				retry,
				loginRequestHandler);
		}

		public static Task<DatabaseConnectionState> CheckValidAsync(this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory,
			bool retry = false,
			ILoginRequestHandler loginRequestHandler = null,
			CancellationToken cancellationToken = default)
		{
			return connection.CheckValidAsync(qualityDatabaseFactory,
				DatabaseConnectionTimeouts.DefaultTestTimeout,
				retry,
				loginRequestHandler,
				cancellationToken);
		}

		public static Task<ServiceInformation> GetServiceInformationAsync(this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory,
			ILoginRequestHandler loginRequestHandler = null)
		{
			return connection.GetServiceInformationAsync(qualityDatabaseFactory,
				DatabaseConnectionTimeouts.DefaultTestTimeout,
				loginRequestHandler);
		}

		public static async Task<string> GetInformationUrlAsync(this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory)
		{
			// Awaits the target instead of returning its task directly, unlike CheckValidAsync and
			// GetServiceInformationAsync.
			return await connection.GetInformationUrlAsync(qualityDatabaseFactory, DatabaseConnectionTimeouts.DefaultTestTimeout);
		}

		public static async Task<string> GetEndpointUrlAsync(this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory)
		{
			return await connection.GetEndpointUrlAsync(qualityDatabaseFactory, DatabaseConnectionTimeouts.DefaultTestTimeout);
		}
	}
}
