// Stand-in for the connection library: a sign-in handler that never gives sign-in data (for work without a user).
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers
{
	public sealed class EmptyLoginRequestHandler : IOAuthLoginRequestHandler
	{
		public static EmptyLoginRequestHandler Instance { get; } = new EmptyLoginRequestHandler();

		public UsernamePasswordCredential CredentialRequest( Uri uri ) => null;

		public Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri ) => Task.FromResult<UsernamePasswordCredential>( null );

		public Task<string> OAuthRequestAsync( Uri uri ) => Task.FromResult<string>( null );
	}
}
