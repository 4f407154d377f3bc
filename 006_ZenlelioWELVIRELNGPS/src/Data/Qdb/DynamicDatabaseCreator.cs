/*
 * Starts background creation of file-based databases from a source file through a
 * DataProviderTaskManager built from the injected file handling and database factory. Each Create
 * method builds a DatabaseConnection for the target file and runs the manager's async creation
 * through TaskRunner under a localized progress title. Cancelling that task's token asks the
 * manager to cancel creation for that connection object. The temporary variant chooses a free .dfs
 * path in the temp folder and deletes the file when the application exits.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class DynamicDatabaseCreator : IDisposable
	{
		public DynamicDatabaseCreator(ITaskRunner taskRunner, IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory)
		{
			_DatabaseFileHandling = databaseFileHandling ?? throw new ArgumentNullException(nameof(databaseFileHandling));
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
			_DataProviderTaskManager = new DataProviderTaskManager(databaseFileHandling, qualityDatabaseFactory);
			TaskRunner = taskRunner ?? throw new ArgumentNullException(nameof(taskRunner));
		}

		public ITaskRunner TaskRunner { get; }

		private readonly DataProviderTaskManager _DataProviderTaskManager;
		private readonly IDatabaseFileHandling _DatabaseFileHandling;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;


		/// <summary>
		/// Returns the source name without its extension and, through the out parameter, a .dfs
		/// path that does not exist yet. If report.dfs and report_1.dfs already exist, the path
		/// becomes report_2.dfs.
		/// </summary>
		private static string GenerateUniqueFilename(string filename, out string dfsFilename)
		{
			string directory = Path.GetTempPath() + @"\PiWeb AdHoc DFS Files\";

			var displayName = Path.GetFileNameWithoutExtension(filename);
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			dfsFilename = directory + displayName + ".dfs";
			if (File.Exists(dfsFilename))
			{
				var uniqueIdentifier = 1;
				do
				{
					dfsFilename = $"{directory}{displayName}_{uniqueIdentifier++}.dfs";
				} while (File.Exists(dfsFilename));
			}

			return displayName;
		}

		public Task<DatabaseConnection> CreateDfmFile(string dfmFile, string qdbFile)
		{
			// new Uri rejects relative strings, so dfmFile must be an absolute path.
			var databaseConnection = new DatabaseConnection { Name = Path.GetFileNameWithoutExtension(dfmFile), DatabaseUrl = (new Uri(dfmFile)).AbsoluteUri };
			string localizedInitQdb = ResourceHelper.Get<DynamicDatabaseCreator>("InitializeQdb");

			return TaskRunner.Run(async (notifier, token) =>
			{
				// Registering the cancel callback links the runner's token to this specific
				// connection in the manager.
				token.Register(() => { _DataProviderTaskManager.CancelFileCreation(databaseConnection); });
				
				return await _DataProviderTaskManager.CreateDfmFileAsync(qdbFile, databaseConnection, notifier);
			}, localizedInitQdb);
		}

		public Task<DatabaseConnection> CreateDfsFile(string dfsFile, string qdbFile)
		{
			var databaseConnection = new DatabaseConnection { Name = Path.GetFileNameWithoutExtension(dfsFile), DatabaseUrl = (new Uri(dfsFile)).AbsoluteUri };
			string localizedInitQdb = ResourceHelper.Get<DynamicDatabaseCreator>("InitializeQdb");

			return TaskRunner.Run(async (notifier, token) =>
			{
				token.Register(() => { _DataProviderTaskManager.CancelFileCreation(databaseConnection); });
				
				return await _DataProviderTaskManager.CreateDfsFileAsync(qdbFile, databaseConnection, notifier);
			}, localizedInitQdb);
		}

		/// <summary>
		/// Creates a .dfs copy of the given file in the temp folder. The connection is flagged
		/// temporary and named after the source with a .qdb extension and a localized read-only
		/// suffix.
		/// </summary>
		public Task<DatabaseConnection> CreateTemporaryDfmFile(string filename)
		{
			var displayName = GenerateUniqueFilename(filename, out var dfsFilename);
			string localizedName = $"{displayName}.qdb ({ResourceHelper.Get<DynamicDatabaseCreator>("Readonly")})";

			var databaseConnection = new DatabaseConnection { Name = localizedName, DatabaseUrl = (new Uri(dfsFilename)).AbsoluteUri, IsTemporary = true };
			string localizedInitQdb = ResourceHelper.Get<DynamicDatabaseCreator>("InitializeQdb");

			// The handler is registered before creation starts, so it runs even when creation
			// fails or is cancelled. Delete errors are swallowed so shutdown continues. This needs
			// a current WPF Application.
			Application.Current.Exit += (sender, args) =>
			{
				try
				{
					_DatabaseFileHandling.DeleteDatabase(dfsFilename, DatabaseFileType.Dfs);
				}
				catch { }
			};

			return TaskRunner.Run(async (notifier, token) =>
			{
				token.Register(() => { _DataProviderTaskManager.CancelFileCreation(databaseConnection); });

				return await _DataProviderTaskManager.CreateDfsFileAsync(filename, databaseConnection, notifier);
			}, localizedInitQdb);
		}

		public void Dispose()
		{
			// Unlike the per-task cancellations, this passes null instead of a specific
			// connection.
			_DataProviderTaskManager.CancelFileCreation(null);
		}
	}
}
