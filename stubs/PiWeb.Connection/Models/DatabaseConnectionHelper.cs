// Stand-in for the connection library: helpers for database connections.
using System;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public static class DatabaseConnectionHelper
	{
		/// <summary>The sign-in of the connection: its mode and the sign-in data cached for its URL.</summary>
		public static AuthenticationContainer GetAuthenticationContainer( DatabaseConnection connection )
		{
			if( connection == null )
				throw new ArgumentNullException( nameof( connection ) );
			return new AuthenticationContainer( connection.ClientAuthenticationMode, CredentialCache.Default.GetUsernamePassword( connection.GetUri() ) );
		}
	}
}
