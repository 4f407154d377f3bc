/*
 * Builds statistics evaluation contexts for inspection plan characteristics from several data
 * sources: measurement view tables, data bundles, a measurement service with a binding source, or
 * raw arrays. Each entry point gathers the measured values and then calls a core overload. That
 * overload reads the tolerance-limit and statistics configuration from the settings service, using
 * the defaults when either is null. It turns the entities into a StatisticsCharacteristic and
 * pairs it with the values. When several entities are given, a synthetic overall characteristic is
 * built that keeps only the attributes all entities share. The 2D variant pairs the values of two
 * characteristics within each measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Metrology.Attributes;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.Integration;


namespace Zenlelio.WELVIREL.Globals.Statistics
{
	public static class StatisticsEvaluationContextFactory
	{
		public static StatisticsEvaluationContext CreateContext( ISettingsService settingsService, IInspectionPlanEntity entity, IEnumerable<IMeasurementView> measurementViewTable )
		{
			// Empty entries are removed by FilterEmpty before the array reaches the core overload,
			// so the context only holds real numbers.
			var values = MeasurementDataHelper.GetMeasurementValues( measurementViewTable, entity ).FilterEmpty().ToArray();

			return CreateContext( settingsService, entity, values );
		}

		public static StatisticsEvaluationContext CreateContext( ISettingsService settingsService, IInspectionPlanEntity entity, double[] values )
		{
			var toleranceLimitsConfiguration = GetLimitsConfiguration( settingsService );
			var statisticsConfiguration = GetStatisticsConfiguration( settingsService );

			return new StatisticsEvaluationContext( ToStatisticsCharacteristic( entity, toleranceLimitsConfiguration ), values, statisticsConfiguration );
		}

		public static bool TryCreateContext( ISettingsService settingsService, DataBundle bundle, out StatisticsEvaluationContext context )
		{
			// Wraps the single bundle in a one-element list so that the list overload does all the
			// work.
			return TryCreateContext( settingsService, new ReadOnlyList<DataBundle>( bundle ), out context );
		}

		public static bool TryCreateContext( ISettingsService settingsService, IReadOnlyList<DataBundle> bundles, out StatisticsEvaluationContext context )
		{
			// Cleared first so that every false return leaves the out parameter null.
			context = null;

			var entities = MeasurementDataHelper.GetConsumerEntities( bundles );
			if( entities.IsEmpty( ) )
				return false;

			// Values of all consumer entities are merged into one array, which feeds an overall
			// characteristic when there is more than one entity.
			var values = MeasurementDataHelper.GetMeasurementValues( bundles, entities ).FilterEmpty( ).ToArray( );

			return TryCreateContext( settingsService, entities, values, out context );
		}

		public static StatisticsEvaluationContext CreateContext( ISettingsService settingsService, IMeasurementService measurementService, IDataBindingSource dataBindingSource, IInspectionPlanEntity entity )
		{
			// Unlike the view-table overload, the measurements are fetched from the service for
			// the given binding source and restricted to this one entity.
			var values = MeasurementDataHelper.GetMeasurementValues( measurementService.GetMeasurements( dataBindingSource ), new[] { entity } ).ToList( );

			return CreateContext( settingsService, entity, values.FilterEmpty( ).ToArray() );
		}

		public static bool TryCreateContext( ISettingsService settingsService, IMeasurementService measurementService, IDataBindingSource dataBindingSource, IInspectionPlanEntity[] entities, out StatisticsEvaluationContext context )
		{
			context = null;
			if( entities.IsEmpty( ) )
				return false;

			// Collects the values of every given entity into one flat list for a combined context.
			var values = MeasurementDataHelper.GetMeasurementValues( measurementService.GetMeasurements( dataBindingSource ), entities ).ToList( );

			return TryCreateContext( settingsService, entities, values.FilterEmpty( ).ToArray(), out context );
		}

		/// <summary>
		/// Fails when the entity array is empty or no characteristic can be built, for example when
		/// every entry is null.
		/// </summary>
		public static bool TryCreateContext( ISettingsService settingsService, IInspectionPlanEntity[] entities, double[] values, out StatisticsEvaluationContext context )
		{
			context = null;
			if( entities.IsEmpty( ) )
				return false;

			var toleranceLimitsConfiguration = GetLimitsConfiguration( settingsService );
			var statisticsConfiguration = GetStatisticsConfiguration( settingsService );

			var characteristic = ToStatisticsCharacteristic( entities, toleranceLimitsConfiguration );
			if( characteristic == null )
				return false;

			context = new StatisticsEvaluationContext( characteristic, values, statisticsConfiguration );
			return true;
		}

		/// <summary>
		/// Returns an empty array when the service holds no data for the source or no consumer
		/// entities are found. Otherwise it yields one context per entity. With
		/// calculateOverallStatistics set and more than one entity, it also appends an overall
		/// context, so three entities give four contexts.
		/// </summary>
		public static IEnumerable<StatisticsEvaluationContext> CreateContexts( ISettingsService settingsService, IMeasurementService measurementService, IDataBindingService dataBindingService, IDataBindingSource dataBindingSource, bool calculateOverallStatistics )
		{
			if( !measurementService.ContainsData( dataBindingSource ) )
				return Array.Empty<StatisticsEvaluationContext>( );

			var entities = MeasurementDataHelper.GetConsumerEntities( dataBindingService, dataBindingSource );
			if( entities.IsEmpty( ) )
				return Array.Empty<StatisticsEvaluationContext>( );

			// Materialized with ToList so the overall context can be appended and the service is
			// not queried again on later enumeration.
			var contexts = entities.Select( ( entity ) => CreateContext( settingsService, measurementService, dataBindingSource, entity ) ).ToList( );
			if( calculateOverallStatistics && entities.IsMultiple( ) && TryCreateContext( settingsService, measurementService, dataBindingSource, entities, out var overallContext ) )
				contexts.Add( overallContext );

			return contexts;
		}

		public static StatisticsEvaluationContext2D CreateContext2D( ISettingsService settingsService, IInspectionPlanEntity entity1, IInspectionPlanEntity entity2, IEnumerable<IMeasurementView> measurementViewTable )
		{
			var valueSet = MeasurementDataHelper.GetMeasurementValueSets( measurementViewTable, new[] { entity1, entity2 } ).ToArray( );

			return CreateContext2D( settingsService, entity1, entity2, valueSet );
		}

		public static StatisticsEvaluationContext2D CreateContext2D( ISettingsService settingsService, IInspectionPlanEntity entity1, IInspectionPlanEntity entity2, IEnumerable<IEnumerable<MeasurementValue>> values )
		{
			var toleranceLimitsConfiguration = GetLimitsConfiguration( settingsService );
			var statisticsConfiguration = GetStatisticsConfiguration( settingsService );

			var valuePairs = new List<Tuple<double?, double?>>( );
			values.ForEach( ( measurementValues ) =>
			{
				// Reuses the sequence when it already is a list, so the two lookups below do not
				// enumerate it twice.
				var measurementValueTable = ( measurementValues as IList<MeasurementValue>) ?? measurementValues.ToList();

				// The null-conditional skips null entries. A measurement that lacks either
				// characteristic adds no pair.
				var value1 = measurementValueTable.FirstOrDefault((x) => x?.Characteristic.Path == entity1.Path);
				var value2 = measurementValueTable.FirstOrDefault((x) => x?.Characteristic.Path == entity2.Path);

				if (value1 != null && value2 != null)
					valuePairs.Add(new Tuple<double?, double?>(value1.Value, value2.Value));
			} );

			// Pairs with a null value are dropped before conversion. A measurement giving (1.2,
			// null) is discarded, while (1.2, 3.4) is kept.
			return new StatisticsEvaluationContext2D( ToStatisticsCharacteristic( entity1, toleranceLimitsConfiguration ), ToStatisticsCharacteristic( entity2, toleranceLimitsConfiguration ), valuePairs.Where(x => x.Item1 != null && x.Item2 != null).Select(x => new Tuple<double, double>(x.Item1.Value, x.Item2.Value)).ToArray(), statisticsConfiguration );
		}

		private static StatisticsCharacteristic CreateOverallCharacteristic( IReadOnlyList<IInspectionPlanEntity> entities, ToleranceLimitsConfiguration limitsConfiguration )
		{
			if( entities.IsEmpty( ) )
				return null;

			// The overall characteristic gets a localized display name instead of a real
			// inspection plan path.
			var name = new PathInformation( PathElement.Char( ResourceHelper.Get( typeof( StatisticsEvaluationContext ), "OverallStatisticName" ) ) );

			// Starts from the first entity's attributes. The loop below then removes every key
			// whose value differs in any later entity.
			var attributeCollection = entities.First( ).GetAllAttributes( ).ToDictionary( k => k.Key, v => ( object ) v.Value );

			foreach( var entity in entities.Skip( 1 ) )
			{
				// Iterates over a snapshot made with ToArray, because keys are removed from the
				// dictionary during the loop.
				foreach( var (key, value) in attributeCollection.ToArray( ) )
				{
					// Example: A has {k1=5, k2=7} and B has {k1=5, k2=8}, so only k1 survives.
					if( !Equals( entity.GetValue( key ), value ) )
						attributeCollection.Remove( key );
				}
			}

			// A fresh Guid and the current time are used on each call, so two overall
			// characteristics never share an identity.
			var inspectionPlanEntity = new SimpleInspectionPlanEntity( Guid.NewGuid( ), 0, DateTime.Now, "", name, InspectionPlanEntity.Characteristic, attributeCollection );

			return ToStatisticsCharacteristic( inspectionPlanEntity, limitsConfiguration );
		}

		private static StatisticsCharacteristic ToStatisticsCharacteristic( IReadOnlyList<IInspectionPlanEntity> entities, ToleranceLimitsConfiguration limitsConfiguration )
		{
			var filteredEntities = entities.FilterNull( ).ToList( );
			if( filteredEntities.IsEmpty( ) )
				return null;

			// The count is taken from the unfiltered list. For [A, null], an overall
			// characteristic is therefore built from A alone rather than A's own characteristic.
			if( !entities.IsSingle( ) )
				return CreateOverallCharacteristic( filteredEntities, limitsConfiguration );

			return ToStatisticsCharacteristic( filteredEntities.First( ), limitsConfiguration );
		}

		private static StatisticsCharacteristic ToStatisticsCharacteristic( IInspectionPlanEntity entity, ToleranceLimitsConfiguration limitsConfiguration )
		{
			// The builder reads tolerance and other attributes through the attribute value
			// provider and applies the limits configuration.
			return new StatisticsCharacteristicBuilder( entity.Name, new InspectionPlanEntityAttributeValueProvider( entity ), limitsConfiguration ).ToStatisticsCharacteristic( );
		}

		private static ToleranceLimitsConfiguration GetLimitsConfiguration( ISettingsService settingsService )
		{
			// Falls back to the default limits when the settings hold none.
			return settingsService.ToleranceLimitsConfiguration ?? ToleranceLimitsConfiguration.Default;
		}

		private static StatisticsConfiguration GetStatisticsConfiguration( ISettingsService settingsService )
		{
			// Same fallback for the statistics configuration.
			return settingsService.StatisticsConfiguration ?? StatisticsConfiguration.Default;
		}
	}
}
