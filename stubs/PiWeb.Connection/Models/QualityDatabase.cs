// Stand-in for the connection library: the services of one opened in-memory database.
using System;
using JobService;
using QdbInterfaces;
using QdbSecurityService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	internal sealed class QualityDatabase : IQualityDatabase
	{
		public QualityDatabase( Uri uri, ILoginRequestHandler loginRequestHandler, int maxUriLength, AuthenticationContainer authenticationContainer )
		{
			DataServiceRest = new InternalDataServiceRestClient( uri, loginRequestHandler, maxUriLength );
			RawDataServiceRest = new InternalRawDataServiceRestClient( uri, loginRequestHandler, maxUriLength );
			SecurityService = MemorySecurityService.For( uri );
			AuthenticationContainer = authenticationContainer;
		}

		public IInternalDataServiceRestClient DataServiceRest { get; }

		public IInternalRawDataServiceRestClient RawDataServiceRest { get; }

		public ISecurityService SecurityService { get; }

		/// <summary>The in-memory database has no job service.</summary>
		public IJobServiceRestClient JobServiceRest => null;

		public AuthenticationContainer AuthenticationContainer { get; set; }

		public void Dispose()
		{
			DataServiceRest.Dispose();
			RawDataServiceRest.Dispose();
		}
	}
}
