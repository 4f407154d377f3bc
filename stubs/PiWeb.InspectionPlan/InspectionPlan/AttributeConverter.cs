// Stand-in for the outside inspection plan library: converts attribute values between their typed form and the data service's text form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public static class AttributeConverter
	{
		public static Attribute[] Convert( IEnumerable<AttributeValue> attributes )
		{
			return attributes?.Where( a => a.Value != null ).Select( a => Convert( a.Value, a.Key ) ).ToArray() ?? new Attribute[ 0 ];
		}

		public static Attribute Convert( object value, ushort key )
		{
			return value == null ? null : new Attribute( key, ConvertValueToString( value ) );
		}

		/// <summary>The typed values of the data service's attributes; a catalog attribute keeps its entry index.</summary>
		public static AttributeValue[] Convert( IEnumerable<Attribute> attributes, Api.DataService.Rest.Configuration configuration )
		{
			return attributes?.Where( a => a != null ).Select( a => new AttributeValue( a.Key, ParseValue( a.Key, a.Value, configuration ) ) ).ToArray() ?? new AttributeValue[ 0 ];
		}

		/// <summary>The text form of a value: numbers and dates in the invariant XML form, catalog entries by their index.</summary>
		public static string ConvertValueToString( object value )
		{
			switch( value )
			{
				case null:
					return null;
				case string text:
					return text;
				case double number:
					return XmlConvert.ToString( number );
				case float number:
					return XmlConvert.ToString( number );
				case DateTime date:
					return XmlConvert.ToString( date, XmlDateTimeSerializationMode.RoundtripKind );
				case CatalogEntry entry:
					return entry.Key.ToString( CultureInfo.InvariantCulture );
				case IFormattable formattable:
					return formattable.ToString( null, CultureInfo.InvariantCulture );
				default:
					return value.ToString();
			}
		}

		/// <summary>Reads the text form of an attribute as the type that its definition in <paramref name="configuration"/> gives.</summary>
		public static object ParseValue( ushort key, string value, Api.DataService.Rest.Configuration configuration )
		{
			if( value == null )
				return null;
			switch( configuration?.GetDefinition( key ) )
			{
				case AttributeDefinition definition:
					switch( definition.Type )
					{
						case AttributeType.Integer:
							return ToInteger( value );
						case AttributeType.Float:
							return ToDouble( value );
						case AttributeType.DateTime:
							return ToDateTime( value );
						default:
							return value;
					}
				case CatalogAttributeDefinition _:
					return short.TryParse( value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index ) ? (object)index : value;
				default:
					return value;
			}
		}

		internal static string GetValueTypeName( object value ) => value is CatalogEntry ? nameof( Int16 ) : value?.GetType().Name ?? string.Empty;

		internal static object ParseValue( string typeName, string value )
		{
			if( value == null )
				return null;
			switch( typeName )
			{
				case nameof( Double ):
				case nameof( Single ):
					return ToDouble( value );
				case nameof( Int32 ):
					return ToInteger( value );
				case nameof( Int16 ):
					return short.Parse( value, CultureInfo.InvariantCulture );
				case nameof( DateTime ):
					return ToDateTime( value );
				default:
					return value;
			}
		}

		internal static double? ToDouble( object value )
		{
			switch( value )
			{
				case null:
					return null;
				case string text:
					return double.TryParse( text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number ) ? number : (double?)null;
				case CatalogEntry entry:
					return entry.Key;
				case IConvertible convertible:
					try
					{
						return convertible.ToDouble( CultureInfo.InvariantCulture );
					}
					catch( Exception ex ) when( ex is FormatException || ex is InvalidCastException )
					{
						return null;
					}
				default:
					return null;
			}
		}

		internal static int? ToInteger( object value )
		{
			var number = ToDouble( value );
			return number.HasValue && !double.IsNaN( number.Value ) && number.Value >= int.MinValue && number.Value <= int.MaxValue ? (int)Math.Round( number.Value ) : (int?)null;
		}

		internal static DateTime? ToDateTime( object value )
		{
			switch( value )
			{
				case DateTime date:
					return date;
				case string text:
					try
					{
						return XmlConvert.ToDateTime( text, XmlDateTimeSerializationMode.RoundtripKind );
					}
					catch( FormatException )
					{
						return null;
					}
				default:
					return null;
			}
		}
	}
}
