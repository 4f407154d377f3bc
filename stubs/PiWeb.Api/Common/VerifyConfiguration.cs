// Stand-in for the data-service client library: checks of what a database configuration supports.
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Common
{
	public static class VerifyConfiguration
	{
		/// <summary>
		/// True when the attribute is meant to be shown to users: it is defined and has a description
		/// (attributes without a name are kept for internal use). (for the attribute tooltips)
		/// </summary>
		public static bool IsVisible( this AbstractAttributeDefinition definition )
		{
			return definition != null && !string.IsNullOrEmpty( definition.Description );
		}

		/// <summary>The measurement attribute that holds the measurement status (a catalog attribute).</summary>
		private const ushort MeasurementStatusKey = 96;

		/// <summary>
		/// True when the configuration has the measurement status attribute as a catalog attribute and its catalog
		/// holds the approved and the blocked entry.
		/// </summary>
		public static bool IsMeasurementStatusSupported( Configuration configuration, CatalogCollection catalogs )
		{
			if( configuration == null || catalogs == null )
				return false;

			if( !( configuration.GetDefinition( Entity.Measurement, MeasurementStatusKey ) is CatalogAttributeDefinition ) )
				return false;

			var catalog = catalogs.GetCatalogue( MeasurementStatusKey, configuration );
			return catalog != null
				&& catalog[ (short)WellKnownCatalogEntries.Measurement.Status.Approved ] != null
				&& catalog[ (short)WellKnownCatalogEntries.Measurement.Status.Blocked ] != null;
		}

		/// <summary>
		/// True when the configuration defines the measurement attributes of aggregated measurements (the aggregation
		/// interval and the aggregation time). (for the aggregation settings)
		/// </summary>
		public static bool IsMeasurementAggregationSupported( Configuration configuration )
		{
			return configuration != null
				&& WellKnownKeys.Measurement.AggregatedMeasurementKeys.All( key => configuration.GetDefinition( Entity.Measurement, key ) != null );
		}

		/// <summary>
		/// True when the aggregation interval attribute is a catalog attribute whose catalog holds an entry for every
		/// aggregation interval. (for the aggregation settings)
		/// </summary>
		public static bool CheckAggregationIntervalCatalog( Configuration configuration, CatalogCollection catalogs )
		{
			if( configuration == null || catalogs == null )
				return false;

			var intervalKey = WellKnownKeys.Measurement.AggregatedMeasurementKeys[ 0 ];
			if( !( configuration.GetDefinition( Entity.Measurement, intervalKey ) is CatalogAttributeDefinition ) )
				return false;

			var catalog = catalogs.GetCatalogue( intervalKey, configuration );
			return catalog != null
				&& Enum.GetValues( typeof( WellKnownCatalogEntries.Measurement.AggregationInterval ) ).Cast<WellKnownCatalogEntries.Measurement.AggregationInterval>().All( interval => catalog[ (short)interval ] != null );
		}
	}
}
