// Stand-in for the data-service client library: an error answer of a server, with the status of its response.
using System;
using System.Net;

namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client
{
	public class WrappedServerErrorException : Exception
	{
		public WrappedServerErrorException( string message, HttpStatusCode statusCode, Exception innerException = null )
			: base( message, innerException )
		{
			Response = new ServerErrorResponse( statusCode );
		}

		public ServerErrorResponse Response { get; }

		public HttpStatusCode StatusCode => Response.StatusCode;

		/// <summary>Whether the request was at fault (a 4xx status) rather than the server.</summary>
		public bool IsClientBasedFault() => (int)StatusCode >= 400 && (int)StatusCode < 500;
	}

	/// <summary>The response that a server error came with.</summary>
	public sealed class ServerErrorResponse
	{
		public ServerErrorResponse( HttpStatusCode statusCode )
		{
			StatusCode = statusCode;
		}

		public HttpStatusCode StatusCode { get; }
	}
}
