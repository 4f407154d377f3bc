// Stand-in for the connection library: the connection to the default database (the one set as DatabaseConnections.DefaultConnection).
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public sealed class DefaultDatabaseConnection : DatabaseConnection
	{
		public const string DefaultName = "Default";

		public DefaultDatabaseConnection()
		{
			var connection = DatabaseConnections.CreateDefault().DefaultConnection;
			Name = connection?.Name ?? DefaultName;
			DatabaseUrl = connection?.DatabaseUrl;
			ClientAuthenticationMode = connection?.ClientAuthenticationMode ?? ClientAuthenticationMode.None;
			RootPart = connection?.RootPart;
			IsPredefined = true;
		}
	}
}
