// Stand-in for the measurement database server: answers measurement queries by filtering the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.Api
{
	internal static class MeasurementQuery
	{
		/// <summary>The measurements of the part at <paramref name="partPath"/> (and below it, if deep) or of the filter's parts, filtered, merged, sorted and limited.</summary>
		public static List<DataMeasurement> Find( MemoryDatabase database, PathInformation partPath, AbstractMeasurementFilterAttributes filter )
		{
			filter = filter ?? new MeasurementFilterAttributes();
			IEnumerable<DataMeasurement> result = database.Measurements;

			var partUuids = PartUuids( database, partPath, filter );
			if( partUuids != null )
				result = result.Where( m => partUuids.Contains( m.PartUuid ) );
			if( filter.MeasurementUuids != null && filter.MeasurementUuids.Length > 0 )
				result = result.Where( m => filter.MeasurementUuids.Contains( m.Uuid ) );
			if( filter.FromModificationDate.HasValue )
				result = result.Where( m => m.LastModified >= filter.FromModificationDate.Value.ToUniversalTime() );
			if( filter.ToModificationDate.HasValue )
				result = result.Where( m => m.LastModified <= filter.ToModificationDate.Value.ToUniversalTime() );

			var selection = filter.AggregationMeasurements == 0 ? AggregationMeasurementSelection.NonAggregationMeasurements : filter.AggregationMeasurements;
			result = result.Where( m => ( selection & ( database.AggregatedMeasurements.Contains( m.Uuid ) ? AggregationMeasurementSelection.AggregationMeasurements : AggregationMeasurementSelection.NonAggregationMeasurements ) ) != 0 );
			if( filter.SearchCondition != null )
				result = result.Where( m => Matches( database.Configuration, m, filter.SearchCondition ) );

			var list = result.ToList();
			if( filter.MergeAttributes != null && filter.MergeAttributes.Length > 0 && partUuids != null && partUuids.Count > 1 )
				list = Merge( list, filter, partUuids );

			list = Sort( database.Configuration, list, filter.OrderBy );
			if( filter.LimitResult >= 0 )
				list = list.Take( filter.LimitResult ).ToList();
			return list;
		}

		/// <summary>The parts whose measurements are searched, or null for all.</summary>
		private static HashSet<Guid> PartUuids( MemoryDatabase database, PathInformation partPath, AbstractMeasurementFilterAttributes filter )
		{
			var parts = database.Entities.OfType<InspectionPlanPart>();
			if( filter.PartUuids != null && filter.PartUuids.Length > 0 )
			{
				var roots = parts.Where( p => filter.PartUuids.Contains( p.Uuid ) ).ToArray();
				return new HashSet<Guid>( filter.Deep ? parts.Where( p => roots.Any( r => p.Path.IsBelow( r.Path ) ) ).Select( p => p.Uuid ).Concat( filter.PartUuids ) : filter.PartUuids );
			}
			if( partPath == null || ( partPath.IsRoot && filter.Deep ) )
				return null;
			return new HashSet<Guid>( parts.Where( p => filter.Deep ? p.Path.IsBelow( partPath ) : p.Path == partPath ).Select( p => p.Uuid ) );
		}

		/// <summary>Keeps the measurements whose merge attribute values occur in all parts (or in at least two), and of those only the master part's, if one is given.</summary>
		private static List<DataMeasurement> Merge( List<DataMeasurement> measurements, AbstractMeasurementFilterAttributes filter, HashSet<Guid> partUuids )
		{
			string Key( SimpleMeasurement m ) => string.Join( "\u0001", filter.MergeAttributes.Select( k => m.GetAttributeValue( k ) ?? string.Empty ) );
			var groups = measurements.GroupBy( Key ).Where( g =>
			{
				var parts = g.Select( m => m.PartUuid ).Distinct().Count();
				switch( filter.MergeCondition )
				{
					case MeasurementMergeCondition.MeasurementsInAllParts: return parts == partUuids.Count;
					case MeasurementMergeCondition.MeasurementsInAtLeastTwoParts: return parts >= 2;
					default: return true;
				}
			} );
			var result = groups.SelectMany( g => g );
			if( filter.MergeMasterPart.HasValue )
				result = result.Where( m => m.PartUuid == filter.MergeMasterPart.Value );
			return result.ToList();
		}

		private static List<DataMeasurement> Sort( Configuration configuration, List<DataMeasurement> measurements, Order[] orderBy )
		{
			if( orderBy == null || orderBy.Length == 0 )
				orderBy = new[] { new Order( SimpleMeasurement.TimeKey, OrderDirection.Descending, Entity.Measurement ) };
			IOrderedEnumerable<DataMeasurement> sorted = null;
			foreach( var order in orderBy )
			{
				var definition = configuration.GetDefinition( order.Attribute ) as AttributeDefinition;
				Func<DataMeasurement, IComparable> key = m => SortKey( definition, order.Attribute == SimpleMeasurement.TimeKey && m.GetAttribute( order.Attribute ) == null ? null : m.GetAttributeValue( order.Attribute ), m, order.Attribute );
				if( sorted == null )
					sorted = order.Direction == OrderDirection.Ascending ? measurements.OrderBy( key, NullFirstComparer.Instance ) : measurements.OrderByDescending( key, NullFirstComparer.Instance );
				else
					sorted = order.Direction == OrderDirection.Ascending ? sorted.ThenBy( key, NullFirstComparer.Instance ) : sorted.ThenByDescending( key, NullFirstComparer.Instance );
			}
			return sorted.ToList();
		}

		private static IComparable SortKey( AttributeDefinition definition, string value, SimpleMeasurement measurement, ushort key )
		{
			if( value == null )
				return key == SimpleMeasurement.TimeKey ? measurement.Created : (IComparable)null;
			return TypedValue( definition?.Type ?? AttributeType.AlphaNumeric, value );
		}

		/// <summary>
		/// Counts the measured values (key 1) of the measurement by status against the limits of their characteristics:
		/// OutOfTolerance beyond the specification limits (2110, 2111), OutOfWarning beyond the warning limits (8014, 8015), else InTolerance.
		/// Values without a number or without limits are not counted.
		/// </summary>
		public static SimpleMeasurementStatus[] Statuses( MemoryDatabase database, DataMeasurement measurement )
		{
			var counts = new Dictionary<string, int>();
			foreach( var value in measurement.Characteristics ?? new DataCharacteristic[ 0 ] )
			{
				var measured = value.Value?.GetDoubleAttributeValue( WellKnownKeys.Value.MeasuredValue );
				var characteristic = database.Entities.FirstOrDefault( e => e.Uuid == value.Uuid );
				if( measured == null || characteristic == null )
					continue;
				var lower = characteristic.GetDoubleAttributeValue( WellKnownKeys.Characteristic.LowerSpecificationLimit );
				var upper = characteristic.GetDoubleAttributeValue( WellKnownKeys.Characteristic.UpperSpecificationLimit );
				var lowerWarning = characteristic.GetDoubleAttributeValue( WellKnownKeys.Characteristic.LowerWarningLimit );
				var upperWarning = characteristic.GetDoubleAttributeValue( WellKnownKeys.Characteristic.UpperWarningLimit );
				if( lower == null && upper == null && lowerWarning == null && upperWarning == null )
					continue;
				string status;
				if( measured < lower || measured > upper )
					status = "OutOfTolerance";
				else if( measured < lowerWarning || measured > upperWarning )
					status = "OutOfWarning";
				else
					status = "InTolerance";
				counts[ status ] = counts.TryGetValue( status, out var count ) ? count + 1 : 1;
			}
			return counts.Select( c => new SimpleMeasurementStatus( c.Key, c.Value ) ).ToArray();
		}

		#region search conditions

		public static bool Matches( Configuration configuration, SimpleMeasurement measurement, GenericSearchCondition condition )
		{
			switch( condition )
			{
				case null:
					return true;
				case GenericSearchAnd and:
					return ( and.Conditions ?? new GenericSearchCondition[ 0 ] ).All( c => Matches( configuration, measurement, c ) );
				case GenericSearchNot not:
					return !Matches( configuration, measurement, not.Condition );
				case GenericSearchAttributeCondition attributeCondition:
					var type = ( configuration?.GetDefinition( attributeCondition.Attribute ) as AttributeDefinition )?.Type ?? ( configuration?.GetDefinition( attributeCondition.Attribute ) is CatalogAttributeDefinition ? AttributeType.Integer : AttributeType.AlphaNumeric );
					return Compare( type, measurement.GetAttributeValue( attributeCondition.Attribute ), attributeCondition.Operation, attributeCondition.Value );
				case GenericSearchFieldCondition fieldCondition:
					return MatchesField( measurement, fieldCondition );
				default:
					throw new NotSupportedException( $"The search condition '{condition.GetType().Name}' is not supported." );
			}
		}

		private static bool MatchesField( SimpleMeasurement measurement, GenericSearchFieldCondition condition )
		{
			switch( ( condition.FieldName ?? string.Empty ).ToLowerInvariant() )
			{
				case "lastmodified": return Compare( AttributeType.DateTime, Attribute.ToInvariantString( measurement.LastModified ), condition.Operation, condition.Value );
				case "created": return Compare( AttributeType.DateTime, Attribute.ToInvariantString( measurement.Created ), condition.Operation, condition.Value );
				case "uuid": return Compare( AttributeType.AlphaNumeric, measurement.Uuid.ToString(), condition.Operation, condition.Value );
				case "partuuid": return Compare( AttributeType.AlphaNumeric, measurement.PartUuid.ToString(), condition.Operation, condition.Value );
				default: throw new NotSupportedException( $"The field '{condition.FieldName}' is not supported." );
			}
		}

		/// <summary>Compares an attribute value with the operand of a condition; a missing value matches only NotEqual and NotIn.</summary>
		internal static bool Compare( AttributeType type, string value, Operation operation, string operand )
		{
			var operands = SplitList( operand );
			if( value == null )
				return operation == Operation.NotEqual || operation == Operation.NotIn;
			switch( operation )
			{
				case Operation.In: return operands.Any( o => CompareValues( type, value, o ) == 0 );
				case Operation.NotIn: return operands.All( o => CompareValues( type, value, o ) != 0 );
				case Operation.Like: return LikeRegex( operand ?? string.Empty ).IsMatch( value );
			}
			var result = CompareValues( type, value, operands.FirstOrDefault() ?? string.Empty );
			switch( operation )
			{
				case Operation.Equal: return result == 0;
				case Operation.NotEqual: return result != 0;
				case Operation.GreaterThan: return result > 0;
				case Operation.GreaterThanOrEqual: return result >= 0;
				case Operation.LessThan: return result < 0;
				case Operation.LessThanOrEqual: return result <= 0;
				default: return false;
			}
		}

		private static int CompareValues( AttributeType type, string a, string b )
		{
			var x = TypedValue( type, a );
			var y = TypedValue( type, b );
			if( x.GetType() != y.GetType() )
				return string.Compare( a, b, StringComparison.OrdinalIgnoreCase );
			return x.CompareTo( y );
		}

		internal static IComparable TypedValue( AttributeType type, string value )
		{
			switch( type )
			{
				case AttributeType.Integer when long.TryParse( value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l ):
					return (double)l;
				case AttributeType.Integer:
				case AttributeType.Float:
					return double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d ) ? d : (IComparable)value.ToLowerInvariant();
				case AttributeType.DateTime when Zenlelio.WELVIREL.PiWeb.Common.DateTime.DateTimeRelative.TryParse( value, out var relative ):
					// A relative date ("-2d") is counted from the time of the query.
					return relative.ToDateTime( DateTime.UtcNow );
				case AttributeType.DateTime:
					return DateTime.TryParse( value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t ) ? t : (IComparable)value.ToLowerInvariant();
				default:
					return value.ToLowerInvariant();
			}
		}

		/// <summary>Splits a comma separated operand list; values in single quotes may hold commas.</summary>
		internal static List<string> SplitList( string operand )
		{
			var result = new List<string>();
			if( operand == null )
				return result;
			var current = new System.Text.StringBuilder();
			var quoted = false;
			foreach( var c in operand )
			{
				if( c == '\'' )
					quoted = !quoted;
				else if( c == ',' && !quoted )
				{
					result.Add( current.ToString().Trim() );
					current.Clear();
				}
				else
					current.Append( c );
			}
			result.Add( current.ToString().Trim() );
			return result;
		}

		/// <summary>'*' and '%' stand for any text, '?' and '_' for one character; the case is ignored.</summary>
		private static Regex LikeRegex( string pattern )
		{
			var regex = Regex.Escape( pattern ).Replace( "\\*", ".*" ).Replace( "%", ".*" ).Replace( "\\?", "." ).Replace( "_", "." );
			return new Regex( "^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline );
		}

		#endregion

		private sealed class NullFirstComparer : IComparer<IComparable>
		{
			public static readonly NullFirstComparer Instance = new NullFirstComparer();

			public int Compare( IComparable x, IComparable y )
			{
				if( x == null )
					return y == null ? 0 : -1;
				if( y == null )
					return 1;
				if( x.GetType() != y.GetType() )
					return string.Compare( x.ToString(), y.ToString(), StringComparison.Ordinal );
				return x.CompareTo( y );
			}
		}
	}
}
