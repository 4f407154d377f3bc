// Stand-in for the connection library: a sign-in handler that can also sign in at a web identity service.
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers
{
	public interface IOAuthLoginRequestHandler : ILoginRequestHandler
	{
		/// <summary>An access token for the service, or null if the user does not sign in.</summary>
		Task<string> OAuthRequestAsync( Uri uri );
	}
}
