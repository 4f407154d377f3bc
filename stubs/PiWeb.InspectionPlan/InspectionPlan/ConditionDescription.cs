// Stand-in for the outside inspection plan library: a search condition, an operation and its value text, which may hold several values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public abstract class ConditionDescription : IEquatable<ConditionDescription>
	{
		#region members

		/// <summary>Separates the values in the value text; a value that holds it, or the quote, is quoted.</summary>
		public const char ValueSeparator = ';';

		private const char Quote = '"';
		private const char Wildcard = '*';
		private static readonly Version Version56 = new Version( 5, 6 );

		#endregion

		#region constructors

		protected ConditionDescription()
		{ }

		protected ConditionDescription( Operation operation, string value )
		{
			Operation = operation;
			Value = value;
		}

		protected ConditionDescription( SpecialOperation operation )
		{
			SpecialOperation = operation;
		}

		#endregion

		#region properties

		public event EventHandler Changed;

		public Operation Operation { get; set; }

		public SpecialOperation SpecialOperation { get; set; }

		/// <summary>The value text, the values in the invariant form, separated by <see cref="ValueSeparator"/>.</summary>
		public string Value { get; set; }

		public abstract FieldType FieldType { get; }

		/// <summary>The key of the attribute or the name of the field that the condition tests.</summary>
		public abstract string SearchKey { get; }

		#endregion

		#region methods

		public abstract bool HasDefinition();

		public void RaiseChanged( object sender ) => Changed?.Invoke( sender, EventArgs.Empty );

		/// <summary>True when the condition can be searched for: it names what it tests, and it has an operator that takes no operand, or an operator and a value.</summary>
		public bool IsValid() => HasDefinition() && ( SpecialOperation != SpecialOperation.None || ( Operation != Operation.None && !string.IsNullOrEmpty( Value ) ) );

		/// <summary>
		/// The operand of the condition as a search query takes it: the values separated by commas. With
		/// <paramref name="escapeSpecialCharacters"/>, a value that holds a comma is put in single quotes.
		/// </summary>
		public string GetValue2QdbQuery( bool escapeSpecialCharacters )
		{
			return string.Join( ",", GetConditionValues().Select( v => escapeSpecialCharacters && v.IndexOf( ',' ) >= 0 ? "'" + v + "'" : v ) );
		}

		/// <summary>Brings this condition, written before version 5.6, into the form of lists (see <see cref="ConvertTo56(ConditionDescription, Version)"/>).</summary>
		public void ConvertTo56( Version version ) => ConvertTo56( this, version );

		/// <summary>Makes the values of this older condition match with wildcards (see <see cref="ConvertWildcards(ConditionDescription)"/>).</summary>
		public void ConvertWildcards() => ConvertWildcards( this );

		/// <summary>The values of the value text.</summary>
		public string[] GetConditionValues() => SplitConditionValueString( Value ).Strings ?? new string[ 0 ];

		/// <summary>The values as they are shown, catalog entries by their description.</summary>
		public IEnumerable<string> GetSearchPartsForDisplay( CatalogCollection catalogs, IEnumerable<AbstractAttributeDefinition> catalogAttributes = null )
		{
			var attributes = catalogAttributes?.OfType<AttributeDefinition>().ToArray() ?? new AttributeDefinition[ 0 ];
			return GetConditionValues().Select( part => GetConditionValueAsDisplayString( part, catalogs, attributes ) ).ToArray();
		}

		public string ValueToString( CatalogCollection catalogs, IEnumerable<AbstractAttributeDefinition> catalogAttributes = null ) => ToString( GetSearchPartsForDisplay( catalogs, catalogAttributes ) );

		/// <summary>The value as it is shown; the value itself, unless a derived condition knows better.</summary>
		protected virtual string GetConditionValueAsDisplayString( string part, CatalogCollection catalogs, AttributeDefinition[] catalogAttributes ) => part;

		public bool Equals( ConditionDescription other )
		{
			return other != null && Operation == other.Operation && SpecialOperation == other.SpecialOperation && string.Equals( Value ?? string.Empty, other.Value ?? string.Empty, StringComparison.Ordinal );
		}

		/// <summary>Joins the values to a value text, quoting those that hold the separator or the quote.</summary>
		public static string ToString( IEnumerable<string> values )
		{
			return string.Join( ValueSeparator.ToString(), ( values ?? Enumerable.Empty<string>() ).Select( v => v ?? string.Empty ).Select( v => v.IndexOf( ValueSeparator ) >= 0 || v.IndexOf( Quote ) >= 0 ? Quote + v.Replace( Quote.ToString(), new string( Quote, 2 ) ) + Quote : v ) );
		}

		public static string ToString( DateTime value ) => XmlConvert.ToString( value, XmlDateTimeSerializationMode.RoundtripKind );

		/// <summary>The value text of another value, such as a relative date.</summary>
		public static string ToString( object value ) => value is IFormattable formattable ? formattable.ToString( null, CultureInfo.InvariantCulture ) : value?.ToString();

		/// <summary>The values of a value text; an unterminated quote gives an error and the values read so far.</summary>
		public static ConditionValues SplitConditionValueString( string value )
		{
			var values = new List<string>();
			if( string.IsNullOrEmpty( value ) )
				return new ConditionValues( values.ToArray(), null );

			var current = new StringBuilder();
			var quoted = false;
			for( var i = 0; i < value.Length; i++ )
			{
				var c = value[ i ];
				if( quoted )
				{
					if( c != Quote )
						current.Append( c );
					else if( i + 1 < value.Length && value[ i + 1 ] == Quote )
						current.Append( value[ ++i ] );
					else
						quoted = false;
				}
				else if( c == Quote )
					quoted = true;
				else if( c == ValueSeparator )
				{
					values.Add( current.ToString() );
					current.Clear();
				}
				else
					current.Append( c );
			}
			values.Add( current.ToString() );
			return new ConditionValues( values.ToArray(), quoted ? new FormatException( "A quoted value is not closed: " + value ) : null );
		}

		/// <summary>Brings the value text of a condition written before version 5.6, which held one value without separators, into the form of lists.</summary>
		public static void ConvertTo56( ConditionDescription condition, Version version )
		{
			if( condition?.Value != null && version != null && version < Version56 )
				condition.Value = ToString( new[] { condition.Value } );
		}

		/// <summary>Makes the values of an older condition, which matched a value anywhere in the text, match with wildcards.</summary>
		public static void ConvertWildcards( ConditionDescription condition )
		{
			if( condition?.Value == null )
				return;
			condition.Value = ToString( condition.GetConditionValues().Select( v => v.IndexOf( Wildcard ) >= 0 ? v : Wildcard + v + Wildcard ) );
		}

		/// <summary>Converts the values, as entered in the current culture, into the invariant form of the condition's field type.</summary>
		public static void ConvertValue( ConditionDescription condition )
		{
			if( condition?.Value == null )
				return;
			condition.Value = ToString( condition.GetConditionValues().Select( v => ConvertValue( v, condition.FieldType ) ) );
		}

		private static string ConvertValue( string value, FieldType type )
		{
			var culture = CultureInfo.CurrentCulture;
			switch( type )
			{
				case FieldType.Real:
					return double.TryParse( value, NumberStyles.Float, culture, out var number ) ? XmlConvert.ToString( number ) : value;
				case FieldType.Int:
					return int.TryParse( value, NumberStyles.Integer, culture, out var integer ) ? XmlConvert.ToString( integer ) : value;
				case FieldType.Datetime:
					return DateTime.TryParse( value, culture, DateTimeStyles.None, out var date ) ? ToString( date ) : value;
				default:
					return value;
			}
		}

		#endregion
	}

	/// <summary>The values of a value text, and the error that splitting it found.</summary>
	public sealed class ConditionValues
	{
		public ConditionValues( string[] strings, Exception error )
		{
			Strings = strings;
			Error = error;
		}

		public string[] Strings { get; }

		public Exception Error { get; }
	}
}
