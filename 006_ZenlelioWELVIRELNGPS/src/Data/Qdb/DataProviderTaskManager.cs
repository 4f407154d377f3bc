using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.QdbImage;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>
	/// Runs creation of local measurement database files as cancellable background tasks, tracked
	/// per connection so they can be cancelled.
	/// </summary>
	public class DataProviderTaskManager
	{
		public DataProviderTaskManager(IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory)
		{
			_DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
		}

		/// <summary>
		/// Creates a database file for the provided file and database type and uploads it to the server. Note! Also works for temporary databases
		/// </summary>
		public async Task<DatabaseConnection?> CreateDfmFileAsync(string qdbFile, DatabaseConnection databaseConnection, Notifier notifier)
		{
			try
			{
				DatabaseConnection? databaseConnection2 = null;
				// Worker exceptions are caught inside CreateDfmFile, so a failure shows up as a
				// null result rather than a thrown exception.
				var task = new BackgroundTask((notifier, cancellationToken) => databaseConnection2 = CreateDfmFile(qdbFile, databaseConnection, notifier, cancellationToken.ToCancelEventArgs()));
				// Add throws if a creation for the same connection is still registered, so only
				// one runs per connection at a time.
				_CreateFileTasks.Add(databaseConnection, task);
				await task.RunAsync(notifier).ConfigureAwait(false);
				// Removal happens after a normal finish; a cancelled task jumps to the catch,
				// which removes it as well so the connection can be registered again.
				_CreateFileTasks.Remove(databaseConnection);
				return databaseConnection2;
			}
			catch (OperationCanceledException)
			{
				// only one return type - nothing to do here
				_CreateFileTasks.Remove(databaseConnection);
				return null;
			}
		}

		/// <summary>
		/// Creates a database file for the provided file and database type and uploads it to the server. Note! Also works for temporary databases
		/// </summary>
		public async Task<DatabaseConnection?> CreateDfsFileAsync(string qdbFile, DatabaseConnection databaseConnection, Notifier notifier)
		{
			try
			{
				DatabaseConnection? databaseConnection2 = null;
				var task = new BackgroundTask((notifier, cancellationToken) => databaseConnection2 = CreateDfsFile(qdbFile, databaseConnection, notifier, cancellationToken.ToCancelEventArgs()));
				// Same per-connection registration as the Dfm variant, with the same duplicate
				// rule.
				_CreateFileTasks.Add(databaseConnection, task);
				await task.RunAsync(notifier).ConfigureAwait(false);
				_CreateFileTasks.Remove(databaseConnection);
				return databaseConnection2;
			}
			catch (OperationCanceledException)
			{
				// only one return type - nothing to do here
				_CreateFileTasks.Remove(databaseConnection);
				return null;
			}
		}

		/// <summary>
		/// Cancels the creation of the database file or all if <paramref name="connection" /> is null.
		/// </summary>
		/// <param name="connection">The connection.</param>
		public void CancelFileCreation(DatabaseConnection? connection)
		{
			// A null connection cancels every registered creation.
			if (connection == null)
			{
				foreach (var task in _CreateFileTasks.Values)
				{
					task.Cancel();
				}
			}
			else
			{
				var task = _CreateFileTasks.GetValue(connection);
				task?.Cancel();
			}
		}

		private DatabaseConnection? CreateDfmFile(string qdbFile, DatabaseConnection databaseConnection, Notifier notifier, CancelEventArgs e)
		{
			try
			{
				// The database URL must be a file URI; its LocalPath gives the file to create, and
				// an invalid URL lands in the catch below.
				var databaseFilePath = new Uri(databaseConnection.DatabaseUrl).LocalPath;
				return CreateFile(databaseFilePath, DatabaseFileType.Dfm, qdbFile, databaseConnection, notifier, e);
			}
			catch (Exception ex)
			{
				// Failures are reported through the notifier and turned into a null result.
				notifier.Error(ex, ResourceHelper.Get<DataProvider>("OperationFailed"));
				return null;
			}
		}

		private DatabaseConnection? CreateDfsFile(string qdbFile, DatabaseConnection databaseConnection, Notifier notifier, CancelEventArgs e)
		{
			try
			{
				var databaseFilePath = new Uri(databaseConnection.DatabaseUrl).LocalPath;
				return CreateFile(databaseFilePath, DatabaseFileType.Dfs, qdbFile, databaseConnection, notifier, e);
			}
			catch (Exception ex)
			{
				notifier.Error(ex, ResourceHelper.Get<DataProvider>("OperationFailed"));
				return null;
			}
		}

		/// <summary>
		/// The file is created, initialized from qdbFile, attached to the server and its inspection
		/// plan imported, with a cancellation check between each stage; a cancelled run returns
		/// null and leaves a partly built file behind.
		/// </summary>
		private DatabaseConnection? CreateFile(string filename, DatabaseFileType databaseFileType, string qdbFile, DatabaseConnection databaseConnection, INotifier notifier, CancelEventArgs e)
		{
			_DatabaseFileHandling.CreateDatabase(filename, databaseFileType);

			if (e.Cancel)
				return null;

			using (notifier.PushMessage(ResourceHelper.Get<DataProvider>("InitializingTempDfm")))
			{
				_DatabaseFileHandling.InitializeDatabase(filename, qdbFile, databaseFileType);
			}

			if (e.Cancel)
				return null;

			// import requires uuids that is why we need to attach it to the server even if it is a temporary database
			using (notifier.PushMessage(ResourceHelper.Get<DataProvider>("ImportingTempDfm")))
			{
				// The model connects through a handler created without a context, separate from
				// any login handler the caller may hold.
				var loginRequestHandler = LoginRequestHandlerFactory.CreateWithoutContext();
				var model = new WritableInspectionPlanModel(_QualityDatabaseFactory);
				model.Connect(databaseConnection, loginRequestHandler);

				if (e.Cancel)
					return null;

				using (var database = _QualityDatabaseFactory.CreateQualityDatabase(model.Connection, loginRequestHandler))
				{
					// import inspection plan
					var provider = new ImageProvider(_QualityDatabaseFactory, databaseConnection, database.DataServiceRest, database.RawDataServiceRest, notifier);
					provider.Restore(model, qdbFile, PathInformation.Root, null, e, null);
				}

				if (e.Cancel)
					return null;
			}

			// This is reached only when no cancellation was seen; the IsTemporary flag is passed
			// on for setting the file to read-only.
			_DatabaseFileHandling.SetReadonly(filename, databaseFileType, databaseConnection.IsTemporary);
			return databaseConnection;
		}

		private readonly IDatabaseFileHandling _DatabaseFileHandling;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		private readonly IDictionary<DatabaseConnection, BackgroundTask> _CreateFileTasks = new Dictionary<DatabaseConnection, BackgroundTask>();
	}
}
