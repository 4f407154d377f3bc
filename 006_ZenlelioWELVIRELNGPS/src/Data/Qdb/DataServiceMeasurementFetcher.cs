/*
 * Fetches measurements from a quality database through its data service REST client. Each call
 * builds a fresh database object from the stored connection and login handler and sends one or
 * more measurement requests. It blocks on each task through Result and returns all results
 * together in one array. The filter and the searchPerPart flag decide between one request and one
 * request per part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public class DataServiceMeasurementFetcher : IMeasurementFetcher
	{
		#region Constructor, Destructor, Finalizer

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="databaseConnection"></param>
		/// <param name="loginRequestHandler"></param>
		/// <param name="qualityDatabaseFactory"></param>
		public DataServiceMeasurementFetcher( DatabaseConnection databaseConnection, ILoginRequestHandler loginRequestHandler,
											  IQualityDatabaseFactory qualityDatabaseFactory )
		{
			_DatabaseConnection = databaseConnection ?? throw new ArgumentNullException( "databaseConnection" );
			_LoginRequestHandler = loginRequestHandler ?? throw new ArgumentNullException( "loginRequestHandler" );
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException( "qualityDatabaseFactory" );
		}

		#endregion


		#region Members

		private readonly DatabaseConnection _DatabaseConnection;
		private readonly ILoginRequestHandler _LoginRequestHandler;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;

		#endregion


		#region Public Methods (1) 

		public SimpleMeasurement[] FetchMeasurements( MeasurementFilterAttributes filter, bool searchPerPart )
		{
			List<SimpleMeasurement> measurements = new List<SimpleMeasurement>();

			// The database object lives only for this call and is disposed once every request has
			// finished.
			using (var qualityDatabase = _QualityDatabaseFactory.CreateQualityDatabase( _DatabaseConnection, _LoginRequestHandler ))
			{
				// Explicit measurement UUIDs, or per-part search switched off, send the whole
				// filter in a single request.
				if ((filter.MeasurementUuids != null && filter.MeasurementUuids.Length != 0) || !searchPerPart)
				{
					measurements.AddRange( qualityDatabase.DataServiceRest.GetMeasurements( null, filter ).Result.ToArray() );
				}
				else
				{
					if (filter.MergeAttributes == null)
					{
						var uuids = filter.PartUuids.ToArray();
						foreach (var uuid in uuids)
						{
							// The filter is narrowed to one part UUID per request, so parts A, B
							// and C give three requests. Afterwards filter.PartUuids holds only
							// the last UUID.
							filter.PartUuids = new Guid[] { uuid };
							measurements.AddRange( qualityDatabase.DataServiceRest.GetMeasurements( null, filter ).Result.ToArray() );
						}
					}
					else
					{
						// With merge attributes set, all parts go out in one request.
						measurements.AddRange( qualityDatabase.DataServiceRest.GetMeasurements( null, filter ).Result.ToArray() );
					}
				}
			}

			return measurements.ToArray();
		}
		#endregion
	}
}
