// Stand-in for the data-service client library: asks the user for sign-in data when a server wants it.
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	public interface ILoginRequestHandler
	{
		/// <summary>The user name and password for the server, or null if the user gives none.</summary>
		UsernamePasswordCredential CredentialRequest( Uri uri );

		Task<UsernamePasswordCredential> CredentialRequestAsync( Uri uri );
	}
}
