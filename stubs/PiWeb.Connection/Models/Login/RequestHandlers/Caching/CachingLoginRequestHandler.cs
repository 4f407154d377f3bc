// Stand-in for the connection library: asks the wrapped handler for sign-in data only if none is cached for the URL.
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching
{
	public sealed class CachingLoginRequestHandler : ILoginRequestHandler
	{
		private readonly ILoginRequestHandler _Handler;

		private CachingLoginRequestHandler( ILoginRequestHandler handler )
		{
			_Handler = handler;
		}

		public static CachingLoginRequestHandler Create( ILoginRequestHandler handler ) => handler as CachingLoginRequestHandler ?? new CachingLoginRequestHandler( handler );

		public UsernamePasswordCredential CredentialRequest( Uri uri ) => CredentialCache.Default.GetUsernamePassword( uri ) ?? _Handler?.CredentialRequest( uri );

		public async Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri )
		{
			return CredentialCache.Default.GetUsernamePassword( uri ) ?? ( _Handler == null ? null : await _Handler.CredentialRequestAsync( uri ).ConfigureAwait( false ) );
		}
	}
}
