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
		Cloud,
		/// <summary>A database on an SQL server; the stand-in never classifies a URL as such.</summary>
		SqlServer,
		/// <summary>A server reached through its web API; the stand-in never classifies a URL as such.</summary>
		HelmholtzWebApi,
		/// <summary>Another name for <see cref="Local"/>.</summary>
		File = Local,
		/// <summary>Other names for <see cref="Remote"/>: a server reached through its web service.</summary>
		Wcf = Remote,
		QDB4 = Remote
	}
}
