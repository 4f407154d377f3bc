/*
 * Writes the measurement search criteria of a filter to the debug log, and does nothing when debug
 * logging is off. Measurement UUIDs take precedence: if any are given, they are logged as they
 * are. Otherwise part UUIDs are logged, each resolved through the inspection plan lookup service
 * to the entity's text when one is found.
 */
using System;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>Implementation of <see cref="ISearchCriteriaLogger"/> based on PiWeb's <see cref="InspectionPlan"/>s.</summary>
	public class ResolvingSearchCriteriaLogger : ISearchCriteriaLogger
	{
		/// <summary>
		/// Creates an instance of the <see cref="ResolvingSearchCriteriaLogger"/> class.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="log" /> == <see langword="null" /></exception>
		/// <exception cref="ArgumentNullException"><paramref name="inspectionPlanLookupService" /> == <see langword="null" /></exception>
		public ResolvingSearchCriteriaLogger( ILog log, IInspectionPlanLookupService inspectionPlanLookupService )
		{
			_Log = log ?? throw new ArgumentNullException( nameof( log ) );
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException( nameof( inspectionPlanLookupService ) );
		}

		/// <inheritdoc />
		public void LogSearchCriteria( MeasurementFilterAttributes filter )
		{
			// Returns before any formatting or lookup work when debug output would be discarded.
			if ( !_Log.IsDebugEnabled )
				return;

			// An empty measurement UUID array falls through to the part branch, while an empty
			// part UUID array still logs a line with zero paths.
			if ( filter.MeasurementUuids != null && filter.MeasurementUuids.Length > 0 )
			{
				var loggedString = string.Join( Environment.NewLine, filter.MeasurementUuids.Select( uuid => uuid.ToString() ) );

				// Several entries start on a new line, so each UUID sits on its own line.
				if ( filter.MeasurementUuids.Length > 1 )
					loggedString = Environment.NewLine + loggedString;

				_Log.DebugFormat( $"Searching for measurements by uuid (with {filter.MeasurementUuids.Length} uuids specified): {loggedString}" );
			}
			else if ( filter.PartUuids != null )
			{
				var loggedString = string.Join( Environment.NewLine, filter.PartUuids.Select( p => _InspectionPlanLookupService.GetEntity( p )?.ToString() ?? p.ToString() ) );

				if ( filter.PartUuids.Length > 1 )
					loggedString = Environment.NewLine + loggedString;

				_Log.DebugFormat( $"Searching for measurements by path (with {filter.PartUuids.Length} paths specified): {loggedString}" );
			}
		}

		private readonly ILog _Log;
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
	}
}
