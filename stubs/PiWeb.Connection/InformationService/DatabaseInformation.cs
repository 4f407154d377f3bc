// Stand-in for the connection library's information service: the database behind a server
// (added by core6 for ServerInformation.DatabaseInformation; owner may extend).
namespace InformationService
{
	public class DatabaseInformation
	{
	}
}
