// Stand-in for the data-service client library: a user name and password for a server.
using System.Net;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities
{
	public sealed class UsernamePasswordCredential
	{
		public UsernamePasswordCredential( string username, string password )
		{
			Username = username;
			Password = password;
		}

		public string Username { get; }

		public string Password { get; }

		public static UsernamePasswordCredential CreateFromNetworkCredential( NetworkCredential credential ) => credential == null ? null : new UsernamePasswordCredential( credential.UserName, credential.Password );
	}
}
