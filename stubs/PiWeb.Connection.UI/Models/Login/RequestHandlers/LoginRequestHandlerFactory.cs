// Stand-in for the connection library: makes the sign-in handlers for the places that connect to databases.
// Plain stand-in: every handler answers with the sign-in data cached for the URL (see CredentialCache) and asks nobody.
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers
{
	public static class LoginRequestHandlerFactory
	{
		/// <summary>A handler for view models, which would ask the user through the messenger.</summary>
		public static ILoginRequestHandler CreateFromMessenger( IMessenger messenger, object owner = null ) => new CachedCredentialLoginRequestHandler();

		/// <summary>A handler for Windows Forms dialogs, which would ask the user with a dialog owned by the control.</summary>
		public static ILoginRequestHandler CreateFromControl( System.Windows.Forms.Control owner ) => new CachedCredentialLoginRequestHandler();

		/// <summary>A handler for work without a user.</summary>
		public static ILoginRequestHandler CreateWithoutContext() => new CachedCredentialLoginRequestHandler();

		private sealed class CachedCredentialLoginRequestHandler : ILoginRequestHandler
		{
			public UsernamePasswordCredential CredentialRequest( Uri uri ) => CredentialCache.Default.GetUsernamePassword( uri );

			public Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri ) => Task.FromResult( CredentialRequest( uri ) );
		}
	}
}
