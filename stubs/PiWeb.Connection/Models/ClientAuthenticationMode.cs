// Stand-in for the connection library: how the client signs in at the database server.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	public enum ClientAuthenticationMode
	{
		None,
		CurrentUser,
		BasicAuth,
		Certificate,
		ApiKeyAndCertificate,
		ImpersonationUser,
		ImpersonationGroup,
		ClientIndependentLogin,
		ClientIndependentLoginWithNoPromptForAuthenticationUri,
		Anonymous
	}
}
