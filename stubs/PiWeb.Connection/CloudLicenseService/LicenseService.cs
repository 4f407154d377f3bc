// Stand-in for the connection library's cloud licence service (for LicensingServiceClientViewModel). Plain
// stand-in: there is no licence server here, so reserving a licence always fails and the program stays unlicensed.
using System;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

namespace CloudLicenseService
{
	public class LicenseService
	{
		/// <summary>Reserves a licence of the subscription at the cloud instance; here it always fails.</summary>
		public Task LockLicenseAsync( Uri cloudUrl, Guid subscriptionId, ILoginRequestHandler loginRequestHandler )
		{
			return Task.FromException( new InvalidOperationException( "No licence service is available at " + cloudUrl + "." ) );
		}
	}
}
