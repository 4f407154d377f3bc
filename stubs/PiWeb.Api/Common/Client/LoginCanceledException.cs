// Stand-in for the data-service client library: the user declined to sign in.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	public class LoginCanceledException : Exception
	{
		public LoginCanceledException()
		{ }

		public LoginCanceledException( string message )
			: base( message )
		{ }
	}
}
