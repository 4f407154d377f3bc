// Stand-in for the data-service client library: an item that carries attributes, and the attribute access shared by all such items.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public interface IAttributeItem
	{
		Attribute[] Attributes { get; set; }
	}

	public static class AttributeItemExtensions
	{
		public static Attribute GetAttribute( this IAttributeItem item, ushort key ) => item?.Attributes?.FirstOrDefault( a => a.Key == key );

		public static string GetAttributeValue( this IAttributeItem item, ushort key ) => GetAttribute( item, key )?.Value;

		/// <summary>The attribute value as a number, or null if it is missing or no number.</summary>
		public static double? GetDoubleAttributeValue( this IAttributeItem item, ushort key )
		{
			var value = GetAttributeValue( item, key );
			return value != null && double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result ) ? result : (double?)null;
		}

		/// <summary>Replaces the attribute with the same key, or adds it; a null or empty value removes it.</summary>
		public static void SetAttribute( this IAttributeItem item, Attribute attribute )
		{
			var result = new List<Attribute>( ( item.Attributes ?? new Attribute[ 0 ] ).Where( a => a.Key != attribute.Key ) );
			if( !string.IsNullOrEmpty( attribute.Value ) )
				result.Add( attribute );
			item.Attributes = result.ToArray();
		}

		public static void SetAttribute( this IAttributeItem item, ushort key, object value ) => SetAttribute( item, new Attribute( key, value ) );

		/// <summary>Adds an attribute without a value (an empty entry, unlike a missing one).</summary>
		public static void InsertNullAttribute( this IAttributeItem item, ushort key )
		{
			item.Attributes = ( item.Attributes ?? new Attribute[ 0 ] ).Where( a => a.Key != key ).Concat( new[] { new Attribute( key, (string)null ) } ).ToArray();
		}
	}
}
