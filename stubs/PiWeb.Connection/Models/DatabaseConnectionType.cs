// Stand-in for the connection library: the kinds of database connections.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public enum DatabaseConnectionType
	{
		Undefined,
		/// <summary>A database file on this machine (a file: URL).</summary>
		Local,
		/// <summary>A database server (an http: or https: URL).</summary>
		Remote,
		/// <summary>A database file on a network share (a UNC path).</summary>
		RemoteWithUnc,
		Cloud
	}
}
