/*
 * Extension helpers around DatabaseConnection. They cover connection testing with an automatic
 * search for working alternative web-service URLs, file-URL parsing and validation, and a login
 * step that asks for and caches credentials when the server requires them. TestConnectionAsync
 * first checks the given connection. On failure, TryFindConnectionAsync builds a grid of scheme,
 * port and path variants through NewConnectionWith and hands them to ScheduleConnectionTestsAsync,
 * which tests them concurrently and returns the first one reported Valid. GetPrefix, GetPort and
 * GetPath split the current URL so its own parts lead the grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.IO.Interop;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class DatabaseConnectionExtensions
	{
		/// <summary>
		/// Candidate values for the alternative search; the current URL's prefix, port and path are
		/// moved in front of these when the grid is built.
		/// </summary>
		private static readonly string[] CheckPrefixes = { "https://", "http://" };
		private static readonly string[] CheckConnectionUrls = { "/DataServiceSoap", "/DataService/services/DataServiceSoap" };
		private static readonly int[] CheckConnectionPorts = { 80, 443, 8080, 9090, 10000 };

		/// <summary>
		/// Pairs the test outcome with the connection it applies to, which on success may be a
		/// modified copy rather than the connection that was passed in.
		/// </summary>
		public class CheckResult
		{
			public CheckResult(ConnectionTestResult result, DatabaseConnection connection)
			{
				Result = result;
				Connection = connection;
			}

			public ConnectionTestResult Result { get; }

			public DatabaseConnection Connection { get; }
		}

		public static async System.Threading.Tasks.Task<CheckResult> TestConnectionAsync(
			this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory,
			ILoginRequestHandler loginRequestHandler,
			bool searchAlternatives = true,
			CancellationToken cancellationToken = default)
		{
			// The first check passes retry as true; alternative candidates are later checked with
			// retry false.
			DatabaseConnectionState type = await connection.CheckValidAsync(qualityDatabaseFactory, true, loginRequestHandler, cancellationToken).ConfigureAwait(false);

			if (type == DatabaseConnectionState.Valid)
			{
				return new CheckResult(ConnectionTestResult.Successful, connection);
			}

			// Without searchAlternatives, a failed check reports ConnectionFailed for the original
			// connection.
			return searchAlternatives
					? await TryFindConnectionAsync(connection, qualityDatabaseFactory, loginRequestHandler, cancellationToken).ConfigureAwait(false)
					: new CheckResult(ConnectionTestResult.ConnectionFailed, connection);
		}

		private static async System.Threading.Tasks.Task<CheckResult> TryFindConnectionAsync(
			this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory,
			ILoginRequestHandler loginRequestHandler,
			CancellationToken cancellationToken)
		{
			// Only web-service connections are varied; every other type fails at once.
			if (connection.ConnectionType != DatabaseConnectionType.Wcf)
			{
				return new CheckResult(ConnectionTestResult.ConnectionFailed, connection);
			}

			string currentPrefix = GetPrefix(connection.DatabaseUrl);
			int currentPort = GetPort(connection.DatabaseUrl);
			string currentPath = GetPath(connection.DatabaseUrl);

			// Remove followed by Insert(0) moves the current value to the front, or adds it when
			// it is not a default. With port 8080 the ports become 8080, 80, 443, 9090, 10000; a
			// port such as 8443 gives six ports and 2 x 6 x 2 = 24 candidates instead of 20.
			List<string> prefixes = new(CheckPrefixes);
			prefixes.Remove(currentPrefix);
			prefixes.Insert(0, currentPrefix);

			List<int> ports = new(CheckConnectionPorts);
			ports.Remove(currentPort);
			ports.Insert(0, currentPort);

			List<string> paths = new(CheckConnectionUrls);
			paths.Remove(currentPath);
			paths.Insert(0, currentPath);

			// Prefix varies slowest and path fastest, so the first candidate rebuilds the current
			// URL. Because the tests run concurrently, the result is whichever valid candidate
			// finishes first, not the earliest in this order.
			DatabaseConnection foundConnection = await ScheduleConnectionTestsAsync(
				                                     (from prefix in prefixes
				                                      from port in ports
				                                      from path in paths
				                                      select NewConnectionWith(connection, prefix, port, path)).ToList(),
				                                     qualityDatabaseFactory,
				                                     loginRequestHandler,
				                                     cancellationToken)
			                                    .ConfigureAwait(false);

			return foundConnection != null
					? new CheckResult(ConnectionTestResult.Successful, foundConnection)
					: new CheckResult(ConnectionTestResult.ConnectionFailed, connection);
		}

		private static async System.Threading.Tasks.Task<DatabaseConnection> TestAsync(
			this DatabaseConnection connection,
			IQualityDatabaseFactory qualityDatabaseFactory,
			ILoginRequestHandler loginRequestHandler,
			CancellationToken cancellationToken)
		{
			// Each candidate is checked once with retry false, and anything other than Valid
			// yields null.
			DatabaseConnectionState result = await connection.CheckValidAsync(qualityDatabaseFactory, false, loginRequestHandler, cancellationToken).ConfigureAwait(false);

			return result == DatabaseConnectionState.Valid ? connection : null;
		}

		private static async System.Threading.Tasks.Task<DatabaseConnection> ScheduleConnectionTestsAsync(
			IEnumerable<DatabaseConnection> connections,
			IQualityDatabaseFactory qualityDatabaseFactory,
			ILoginRequestHandler loginRequestHandler,
			CancellationToken cancellationToken)
		{
			// The local source is cancelled when the caller's token is, and its token is the one
			// passed to every test.
			CancellationTokenSource localTokenSource = new();
			cancellationToken.Register(localTokenSource.Cancel);

			// PLINQ with up to eight workers only starts the async tests; ToList collects the
			// running tasks, which then proceed concurrently.
			List<System.Threading.Tasks.Task<DatabaseConnection>> tasks = (from connection in connections.AsParallel().WithDegreeOfParallelism(8)
			                                                               select connection.TestAsync(qualityDatabaseFactory, loginRequestHandler, localTokenSource.Token))
					.ToList();

			// If the caller cancelled during scheduling, the result is null without waiting.
			if (!cancellationToken.IsCancellationRequested)
			{
				while (tasks.Count > 0)
				{
					// WhenAny yields tasks in completion order. The first non-null result is
					// returned and the remaining tasks are not awaited. A faulted test makes
					// reading Result throw out of this method.
					System.Threading.Tasks.Task<DatabaseConnection> task = await System.Threading.Tasks.Task.WhenAny(tasks.ToArray()).ConfigureAwait(false);
					tasks.Remove(task);

					if (task.Result != null)
					{
						return task.Result;
					}
				}
			}

			// Reached when every candidate returned null, or on cancellation.
			return null;
		}
		
		private static int GetPort(string uri)
		{
			UriBuilder uriBuilder = new(uri);

			if (uriBuilder.Scheme != Uri.UriSchemeHttp
				&& uriBuilder.Scheme != Uri.UriSchemeHttps)
			{
				uriBuilder = new UriBuilder("http://" + uri);
			}

			return uriBuilder.Port;
		}

		/// <summary>
		/// Same re-parsing as GetPort; the path keeps its leading slash, matching the
		/// CheckConnectionUrls entries.
		/// </summary>
		private static string GetPath(string uri)
		{
			UriBuilder uriBuilder = new(uri);

			if (uriBuilder.Scheme != Uri.UriSchemeHttp
				&& uriBuilder.Scheme != Uri.UriSchemeHttps)
			{
				uriBuilder = new UriBuilder("http://" + uri);
			}

			return uriBuilder.Path;
		}

		/// <summary>
		/// Unlike GetPort and GetPath, this does not re-parse, so text without an http or https
		/// scheme gives an empty prefix.
		/// </summary>
		private static string GetPrefix(string uri)
		{
			UriBuilder uriBuilder = new(uri);

			if (uriBuilder.Scheme == Uri.UriSchemeHttp)
			{
				return "http://";
			}

			if (uriBuilder.Scheme == Uri.UriSchemeHttps)
			{
				return "https://";
			}

			return string.Empty;
		}

		/// <summary>
		/// Works on a copy made by the DatabaseConnection copy constructor, so the passed
		/// connection's URL is left as it was. Returns null when the rebuilt URL is not a
		/// well-formed absolute URI.
		/// </summary>
		private static DatabaseConnection NewConnectionWith(this DatabaseConnection connection,
			string prefix,
			int port,
			string path)
		{
			DatabaseConnection newConnection = new(connection);
			UriBuilder newUri = new(newConnection.DatabaseUrl);

			if (newUri.Scheme != Uri.UriSchemeHttp
				&& newUri.Scheme != Uri.UriSchemeHttps)
			{
				newConnection.DatabaseUrl = "http://" + newConnection.DatabaseUrl;
			}

			newUri = new UriBuilder(newConnection.DatabaseUrl)
					 {
						 Scheme = prefix,
						 Port = port,
						 Path = path,
					 };

			string newUrl = newUri.Uri.ToString();

			if (!System.Uri.IsWellFormedUriString(newUrl, UriKind.Absolute))
			{
				return null;
			}

			newConnection.DatabaseUrl = newUrl;

			return newConnection;
		}

		public static string ExtractFilePathFromUri(string uri)
		{
			if (string.IsNullOrEmpty(uri) || uri == "http://")
			{
				return null;
			}

			string path = null;

			try
			{
				Uri parsedUri = new(uri);

				if (parsedUri.Scheme == Uri.UriSchemeFile)
				{
					path = parsedUri.LocalPath;
				}
			}
			catch (UriFormatException)
			{
			}

			return path;
		}

		/// <summary>
		/// Reports problems only by throwing. The Uri constructor rejects unparsable text, non-file
		/// URLs give ArgumentException, and NotSupportedException is thrown when the file lies on a
		/// network share or databaseFileHandling rejects it. The network-share check comes first,
		/// so a remote file never reaches the file-type check.
		/// </summary>
		public static void CheckForValidFileUrl(IDatabaseFileHandling databaseFileHandling, string url)
		{
			System.Uri uri = new(url);

			if (uri.IsFile)
			{
				string path = uri.LocalPath;
				string extension = System.IO.Path.GetExtension(path);

				if (FileSystemHelper.GetPathType(path) == PathType.RemoteFile)
				{
					throw new System.NotSupportedException(ResourceHelper.Get<QdbResources>("DatabaseOnNetworkShare_Message"));
				}

				if (!databaseFileHandling.IsValidDatabaseFile(path))
				{
					throw new System.NotSupportedException(ResourceHelper.Format<QdbResources>("DatabaseFileTypeInvalid_Message", extension));
				}
			}
			else
			{
				throw new System.ArgumentException("Url is not a file url: " + System.Environment.NewLine + uri);
			}
		}

		/// <summary>
		/// Only connections without client authentication are probed: it opens a database with the
		/// PKI test timeout, reads the service information and, when security is enabled, asks for
		/// a user name and password through a caching wrapper around loginRequestHandler. A
		/// received credential is added to CredentialCache.Default for the database URL. False
		/// means no database could be created or no credential was given. Missing service
		/// information counts as security disabled, and any other authentication mode returns true
		/// without contacting the server.
		/// </summary>
		public static async System.Threading.Tasks.Task<bool> ForceLoginIfNeededAsync(this DatabaseConnection connection, IQualityDatabaseFactory databaseFactory, ILoginRequestHandler loginRequestHandler, CancellationToken cancellationToken = default)
		{
			if (loginRequestHandler is null)
			{
				throw new System.ArgumentNullException(nameof(loginRequestHandler));
			}

			if (databaseFactory is null)
			{
				throw new System.ArgumentNullException(nameof(databaseFactory));
			}

			if (connection.ClientAuthenticationMode == ClientAuthenticationMode.None)
			{
				using (QdbInterfaces.IQualityDatabase qualityDatabase = await databaseFactory.CreateQualityDatabaseAsync(connection, loginRequestHandler, DatabaseConnectionTimeouts.DefaultPkiTestTimeout).ConfigureAwait(false))
				{
					if (qualityDatabase is null)
					{
						return false;
					}

					ServiceInformation serviceInformation = await qualityDatabase.DataServiceRest.GetServiceInformation(cancellationToken).ConfigureAwait(false);

					if (serviceInformation?.SecurityEnabled ?? false)
					{
						UsernamePasswordCredential credential = await CachingLoginRequestHandler.Create(loginRequestHandler)
																								.CredentialRequestAsync(new Uri(connection.DatabaseUrl))
																								.ConfigureAwait(false);

						if (credential != null)
						{
							CredentialCache.Default.AddCredential(new Uri(connection.DatabaseUrl), credential);

							return true;
						}

						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Blocking twin of ForceLoginIfNeededAsync with the same outcomes; the handler and factory
		/// parameters come in the opposite order.
		/// </summary>
		public static bool ForceLoginIfNeeded(this DatabaseConnection connection, ILoginRequestHandler loginRequestHandler, IQualityDatabaseFactory databaseFactory, CancellationToken cancellationToken = default)
		{
			if (loginRequestHandler is null)
			{
				throw new System.ArgumentNullException(nameof(loginRequestHandler));
			}

			if (databaseFactory is null)
			{
				throw new System.ArgumentNullException(nameof(databaseFactory));
			}

			if (connection.ClientAuthenticationMode == ClientAuthenticationMode.None)
			{
				using (QdbInterfaces.IQualityDatabase qualityDatabase = databaseFactory.CreateQualityDatabase(connection, loginRequestHandler, DatabaseConnectionTimeouts.DefaultPkiTestTimeout))
				{
					if (qualityDatabase is null)
					{
						return false;
					}

					// Waits synchronously on the async service-information call.
					ServiceInformation serviceInformation = qualityDatabase.DataServiceRest.GetServiceInformation(cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();

					if (serviceInformation?.SecurityEnabled ?? false)
					{
						UsernamePasswordCredential credential = CachingLoginRequestHandler.Create(loginRequestHandler)
																						  .CredentialRequest(new Uri(connection.DatabaseUrl));

						if (credential != null)
						{
							CredentialCache.Default.AddCredential(new Uri(connection.DatabaseUrl), credential);

							return true;
						}

						return false;
					}
				}
			}

			return true;
		}
	}
}
