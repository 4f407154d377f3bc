using log4net;


namespace Zenlelio.WELVIREL.NGPS
{
  public struct NullDatabaseFileHandling : IDatabaseFileHandling
  {
    private static readonly ILog Log = LogManager.GetLogger(nameof(NullDatabaseFileHandling));
    public static IDatabaseFileHandling Instance = new NullDatabaseFileHandling();

    public void CreateDatabase(string filename, DatabaseFileType databaseFileType)
    {
      Log.Debug("CreateDatabase() is not implemented by NullDatabaseFileHandling");
    }

    public void DeleteDatabase(string filename, DatabaseFileType databaseFileType)
    {
      Log.Debug("DeleteDatabase() is not implemented by NullDatabaseFileHandling");
    }

    public void InitializeDatabase(string filename, string qdbConfigurationFile, DatabaseFileType databaseFileType)
    {
      Log.Debug("InitializeDatabase() is not implemented by NullDatabaseFileHandling");
    }

    public void SetReadonly(string filename, DatabaseFileType databaseFileType, bool makeReadonly)
    {
      Log.Debug("SetReadonly() is not implemented by NullDatabaseFileHandling");
    }

    public bool IsValidDatabaseFile(string filename)
    {
      Log.Debug("IsValidDatabaseFile() is not implemented by NullDatabaseFileHandling");
      // Every file is reported as invalid.
      return false;
    }

    public void MigrateDatabaseFile(string filename)
    {
      Log.Debug("MigrateDatabaseFile() is not implemented by NullDatabaseFileHandling");
    }
  }
}
