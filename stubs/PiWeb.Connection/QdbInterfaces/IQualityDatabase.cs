// Stand-in for the connection library: the services of one opened database.
using System;
using JobService;
using QdbSecurityService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace QdbInterfaces
{
	public interface IQualityDatabase : IDisposable
	{
		IInternalDataServiceRestClient DataServiceRest { get; }

		IInternalRawDataServiceRestClient RawDataServiceRest { get; }

		/// <summary>The users, groups and access rights; null if the database has no security service.</summary>
		ISecurityService SecurityService { get; }

		/// <summary>The jobs of the users; null if the database has no job service.</summary>
		IJobServiceRestClient JobServiceRest { get; }

		/// <summary>How the services sign in; setting it makes them use the new sign-in data.</summary>
		AuthenticationContainer AuthenticationContainer { get; set; }
	}
}
