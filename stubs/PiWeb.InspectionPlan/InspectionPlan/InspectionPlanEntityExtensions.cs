// Stand-in for the outside inspection plan library: reads the attributes with a fixed meaning (nominal value, tolerances, decimals, formula...) of inspection plan entities.
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public static class InspectionPlanEntityExtensions
	{
		#region members

		private const ushort CharacteristicTypeKey = 2004;
		/// <summary>The text that names what a characteristic specifies (for example "Roughness.Abt", a bearing-ratio curve).</summary>
		private const ushort SpecificationKey = 2005;
		private const ushort FormulaKey = 2021;
		private const ushort DecimalsKey = 2022;
		private const ushort DesiredKey = 2100;
		private const ushort NominalKey = 2101;
		private const ushort UnitKey = 2142;
		private const ushort CategoryKey = 2342;

		/// <summary>The uuid of the catalog whose entries are the measured values of the characteristic.</summary>
		private const ushort MeasurementValueCatalogKey = 12005;

		#endregion

		#region methods

		public static bool IsCharacteristic( this IInspectionPlanEntity entity ) => entity?.Type == InspectionPlanEntity.Characteristic;

		public static PathInformation GetPath( this IInspectionPlanEntity entity ) => entity?.Path;

		public static IEnumerable<PathInformation> GetPaths( this IEnumerable<IInspectionPlanEntity> entities ) => entities.Where( e => e != null ).Select( e => e.Path );

		/// <summary>Whether the entity holds a value (not an empty text) for the attribute.</summary>
		public static bool HasEntityValue( this IInspectionPlanEntity entity, ushort key )
		{
			var value = entity?.GetValue( key );
			return value != null && !( value is string text && text.Length == 0 );
		}

		/// <summary>The category that the characteristic is grouped and colored by.</summary>
		public static string GetCategory( this IInspectionPlanEntity entity ) => entity?.GetString( CategoryKey );

		/// <summary>The path of the entity below <paramref name="commonParentPath"/>; its name where it does not lie below it.</summary>
		public static string GetShortCharacteristicName( this IInspectionPlanEntity entity, PathInformation commonParentPath )
		{
			if( entity == null )
				return null;
			return commonParentPath != null && entity.Path.Count > commonParentPath.Count && entity.Path.IsBelow( commonParentPath ) ? entity.Path.RelativeTo( commonParentPath ).ToStringWithoutRoot() : entity.Name;
		}

		/// <summary>The path of the entity below the common parent of <paramref name="characteristics"/>.</summary>
		public static string GetShortCharacteristicName( this IInspectionPlanEntity entity, IEnumerable<IInspectionPlanEntity> characteristics )
		{
			var paths = characteristics?.GetPaths().ToArray() ?? new PathInformation[ 0 ];
			var parent = paths.Length > 1 ? paths.FindCommonParent() : entity?.Path.ParentPath;
			return entity.GetShortCharacteristicName( parent );
		}

		/// <summary>Whether the characteristic is calculated from others by a formula.</summary>
		public static bool IsCalculatedCharacteristic( this IInspectionPlanEntity entity ) => entity.IsCharacteristic() && !string.IsNullOrWhiteSpace( entity.GetFormula() );

		public static string GetFormula( this IInspectionPlanEntity entity ) => entity?.GetString( FormulaKey );

		/// <summary>The specification text of the characteristic, or null.</summary>
		public static string CharacteristicSpecification( this IInspectionPlanEntity entity ) => entity?.GetString( SpecificationKey );

		public static double? GetNumber( this IInspectionPlanEntity entity, ushort key ) => entity?.GetDouble( key );

		public static double? GetNominal( this IInspectionPlanEntity entity ) => entity.GetNumber( NominalKey );

		/// <summary>The desired (target) value.</summary>
		public static double? GetDesired( this IInspectionPlanEntity entity ) => entity.GetNumber( DesiredKey );

		public static int? GetDecimals( this IInspectionPlanEntity entity ) => entity?.GetInteger( DecimalsKey );

		public static string GetUnit( this IInspectionPlanEntity entity ) => entity?.GetString( UnitKey );

		/// <summary>The type of the characteristic; a characteristic without one counts as a measured (nominal/actual) one.</summary>
		public static WellKnownCatalogEntries.Characteristic.Type GetCharacteristicType( this IInspectionPlanEntity entity )
		{
			var value = entity?.GetValue( CharacteristicTypeKey );
			var index = value is CatalogEntry entry ? entry.Key : AttributeConverter.ToInteger( value );
			return (WellKnownCatalogEntries.Characteristic.Type)( index ?? 0 );
		}

		public static Guid? GetMeasurementValueCatalogUuid( this IInspectionPlanEntity entity )
		{
			return Guid.TryParse( entity?.GetString( MeasurementValueCatalogKey ), out var uuid ) ? uuid : (Guid?)null;
		}

		/// <summary>The catalog entry that the attribute holds, or null.</summary>
		public static CatalogEntry GetCatalogueEntry( this IInspectionPlanEntity entity, ushort key ) => entity?.GetValue( key ) as CatalogEntry;

		/// <summary>The tolerance: the specification limits, or the nominal value plus the tolerances.</summary>
		public static Tolerance GetTolerances( this IInspectionPlanEntity entity ) => entity == null ? Tolerance.Unbounded : CreateLimitProvider( entity ).GetTolerance();

		public static Tolerance GetLimit( this IInspectionPlanEntity entity, ToleranceLimits limit, ToleranceUsageMode toleranceUsageMode ) => entity == null ? Tolerance.Unbounded : CreateLimitProvider( entity ).GetLimit( limit, toleranceUsageMode );

		public static Tolerance GetLimit( this IInspectionPlanEntity entity, WellKnownToleranceLimits limit, ToleranceLimitsConfiguration limitsConfiguration ) => entity == null ? Tolerance.Unbounded : CreateLimitProvider( entity ).GetLimit( limit, limitsConfiguration );

		public static double? GetLimitUsage( this IInspectionPlanEntity entity, double? value, WellKnownToleranceLimits limit, ToleranceLimitsConfiguration limitsConfiguration )
		{
			if( entity == null )
				return null;
			limitsConfiguration = limitsConfiguration ?? ToleranceLimitsConfiguration.Default;
			var provider = CreateLimitProvider( entity );
			return LimitAlgorithms.GetLimitUsage( value, provider.GetLimit( limit, limitsConfiguration ), 0.0, entity.GetNominal(), provider.IsLowerBoundaryNatural(), provider.IsUpperBoundaryNatural(), limitsConfiguration.ToleranceUsageMode );
		}

		public static double? GetLimitExceedance( this IInspectionPlanEntity entity, double? value, WellKnownToleranceLimits limit, ToleranceLimitsConfiguration limitsConfiguration )
		{
			if( entity == null )
				return null;
			var provider = CreateLimitProvider( entity );
			var bounded = LimitAlgorithms.GetNaturalBoundedLimit( provider.GetLimit( limit, limitsConfiguration ?? ToleranceLimitsConfiguration.Default ), provider.IsLowerBoundaryNatural(), provider.IsUpperBoundaryNatural() );
			return LimitAlgorithms.GetLimitExceedance( value, bounded );
		}

		private static ILimitProvider CreateLimitProvider( IInspectionPlanEntity entity ) => new LimitProvider( new InspectionPlanEntityAttributeValueProvider( entity ) );

		#endregion
	}
}
