
/*
 * Creates, deletes, initializes, migrates and sets read-only database files of two types, and
 * checks whether a file is a valid database.
 */
namespace Zenlelio.WELVIREL.NGPS {
	public enum DatabaseFileType {
		Dfm,
		Dfs
	}

	public interface IDatabaseFileHandling {
		void CreateDatabase(string filename, DatabaseFileType databaseFileType);
		void DeleteDatabase(string filename, DatabaseFileType databaseFileType);
		void InitializeDatabase(string filename, string qdbConfigurationFile, DatabaseFileType databaseFileType);
		void SetReadonly(string filename, DatabaseFileType databaseFileType, bool makeReadonly);
		/// <summary>
		/// Takes only a file name, with no database type, unlike the other members that change
		/// files.
		/// </summary>
		bool IsValidDatabaseFile(string filename);
		void MigrateDatabaseFile(string filename);
	}
}
