// Stand-in for the data-service client library: an attribute (key and value in the service's invariant text form).
using System;
using System.Globalization;
using System.Xml;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public sealed class Attribute : IEquatable<Attribute>
	{
		public Attribute()
		{ }

		public Attribute( ushort key, string value )
		{
			Key = key;
			Value = value;
		}

		public Attribute( ushort key, object value )
		{
			Key = key;
			RawValue = value;
			Value = ToInvariantString( value );
		}

		public ushort Key { get; set; }

		public string Value { get; set; }

		/// <summary>The value as it was handed over, if the attribute was made from a typed value.</summary>
		public object RawValue { get; set; }

		internal static string ToInvariantString( object value )
		{
			switch( value )
			{
				case null: return null;
				case string s: return s;
				case DateTime d: return XmlConvert.ToString( d, XmlDateTimeSerializationMode.RoundtripKind );
				case double d: return XmlConvert.ToString( d );
				case float f: return XmlConvert.ToString( f );
				case IFormattable f: return f.ToString( null, CultureInfo.InvariantCulture );
				default: return value.ToString();
			}
		}

		public bool Equals( Attribute other ) => other is not null && Key == other.Key && Value == other.Value;

		public override bool Equals( object obj ) => Equals( obj as Attribute );

		public override int GetHashCode() => Key.GetHashCode() ^ ( Value?.GetHashCode() ?? 0 );

		public override string ToString() => $"{Key}: {Value}";
	}
}
