// Stand-in for the connection library: how a client signs in at a database (the mode and, if any, the user name and password).
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public sealed class AuthenticationContainer
	{
		public AuthenticationContainer( ClientAuthenticationMode mode, UsernamePasswordCredential credential = null )
		{
			Mode = mode;
			Credential = credential;
		}

		public ClientAuthenticationMode Mode { get; }

		public UsernamePasswordCredential Credential { get; }
	}
}
