// Stand-in for the connection library: the result of checking a database connection.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public enum DatabaseConnectionState
	{
		Valid,
		NotAccessible,
		UnsupportedApiVersion
	}
}
