// Stand-in for the connection library's information service: the database behind a server
// (for ServerInformation.DatabaseInformation).
namespace InformationService
{
	public class DatabaseInformation
	{
		/// <summary>The kind of database (for DatabaseInformationViewModel, as are the members below).</summary>
		public string Type { get; set; }

		/// <summary>The database file, for a database that is a file.</summary>
		public string FilePath { get; set; }

		public string DomainServerName { get; set; }

		public bool SecurityEnabled { get; set; }

		public SecurityMode SecurityMode { get; set; }

		public AuthenticationMode AuthenticationMode { get; set; }

		public VersioningType HistoryVersioningType { get; set; }
	}
}
