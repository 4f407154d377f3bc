// Stand-in for the data-service client library: search conditions to and from their text form.
// Text form: conditions joined by '+' (and); "!(...)" negates; "(...)" groups; a condition is
// "key op [value]" for an attribute (numeric key) or "name op [value]" for a field, with op one of
// = <> > < >= <= in notIn like; in the value, ']' and '\' are escaped with '\'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public static class SearchConditionParser
	{
		private static readonly (string Text, Operation Operation)[] Operators =
		{
			( "<>", Operation.NotEqual ), ( ">=", Operation.GreaterThanOrEqual ), ( "<=", Operation.LessThanOrEqual ),
			( "=", Operation.Equal ), ( ">", Operation.GreaterThan ), ( "<", Operation.LessThan ),
			( "notIn", Operation.NotIn ), ( "in", Operation.In ), ( "like", Operation.Like )
		};

		/// <summary>The condition tree of the text; null for an empty text. Throws a <see cref="FormatException"/> for a malformed text.</summary>
		public static GenericSearchCondition Parse( string text )
		{
			if( string.IsNullOrWhiteSpace( text ) )
				return null;
			var position = 0;
			var result = ParseAnd( text, ref position );
			SkipBlanks( text, ref position );
			if( position != text.Length )
				throw new FormatException( $"Unexpected '{text[ position ]}' at {position} in the search condition '{text}'." );
			return result;
		}

		public static string GenericConditionToString( GenericSearchCondition condition )
		{
			switch( condition )
			{
				case null:
					return string.Empty;
				case GenericSearchAnd and:
					return string.Join( "+", ( and.Conditions ?? new GenericSearchCondition[ 0 ] ).Where( c => c != null ).Select( c => c is GenericSearchAnd ? "(" + GenericConditionToString( c ) + ")" : GenericConditionToString( c ) ) );
				case GenericSearchNot not:
					return "!(" + GenericConditionToString( not.Condition ) + ")";
				case GenericSearchAttributeCondition attribute:
					return attribute.Attribute + OperatorText( attribute.Operation ) + "[" + EscapeValue( attribute.Value ) + "]";
				case GenericSearchFieldCondition field:
					return field.FieldName + OperatorText( field.Operation ) + "[" + EscapeValue( field.Value ) + "]";
				default:
					throw new NotSupportedException( $"The search condition '{condition.GetType().Name}' has no text form." );
			}
		}

		private static string OperatorText( Operation operation )
		{
			var text = Operators.First( o => o.Operation == operation ).Text;
			return char.IsLetter( text[ 0 ] ) ? " " + text + " " : text;
		}

		private static string EscapeValue( string value ) => ( value ?? string.Empty ).Replace( "\\", "\\\\" ).Replace( "]", "\\]" );

		private static GenericSearchCondition ParseAnd( string text, ref int position )
		{
			var conditions = new List<GenericSearchCondition> { ParseUnary( text, ref position ) };
			SkipBlanks( text, ref position );
			while( position < text.Length && text[ position ] == '+' )
			{
				position++;
				conditions.Add( ParseUnary( text, ref position ) );
				SkipBlanks( text, ref position );
			}
			return conditions.Count == 1 ? conditions[ 0 ] : new GenericSearchAnd( conditions );
		}

		private static GenericSearchCondition ParseUnary( string text, ref int position )
		{
			SkipBlanks( text, ref position );
			if( position < text.Length && text[ position ] == '!' )
			{
				position++;
				SkipBlanks( text, ref position );
				return new GenericSearchNot( ParseGroup( text, ref position ) );
			}
			if( position < text.Length && text[ position ] == '(' )
				return ParseGroup( text, ref position );
			return ParseCondition( text, ref position );
		}

		private static GenericSearchCondition ParseGroup( string text, ref int position )
		{
			Expect( text, ref position, '(' );
			var result = ParseAnd( text, ref position );
			SkipBlanks( text, ref position );
			Expect( text, ref position, ')' );
			return result;
		}

		private static GenericSearchCondition ParseCondition( string text, ref int position )
		{
			var start = position;
			while( position < text.Length && ( char.IsLetterOrDigit( text[ position ] ) || text[ position ] == '_' ) )
				position++;
			var name = text.Substring( start, position - start );
			if( name.Length == 0 )
				throw new FormatException( $"A condition is missing at {start} in the search condition '{text}'." );
			SkipBlanks( text, ref position );
			var rest = text.Substring( position );
			var op = Operators.FirstOrDefault( o => rest.StartsWith( o.Text, StringComparison.Ordinal ) );
			if( op.Text == null )
				throw new FormatException( $"An operator is missing at {position} in the search condition '{text}'." );
			position += op.Text.Length;
			SkipBlanks( text, ref position );
			Expect( text, ref position, '[' );
			var value = new StringBuilder();
			while( position < text.Length && text[ position ] != ']' )
			{
				if( text[ position ] == '\\' && position + 1 < text.Length )
					position++;
				value.Append( text[ position++ ] );
			}
			Expect( text, ref position, ']' );

			if( ushort.TryParse( name, out var key ) )
				return new GenericSearchAttributeCondition { Attribute = key, Operation = op.Operation, Value = value.ToString() };
			return new GenericSearchFieldCondition { FieldName = name, Operation = op.Operation, Value = value.ToString() };
		}

		private static void Expect( string text, ref int position, char c )
		{
			if( position >= text.Length || text[ position ] != c )
				throw new FormatException( $"'{c}' expected at {position} in the search condition '{text}'." );
			position++;
		}

		private static void SkipBlanks( string text, ref int position )
		{
			while( position < text.Length && char.IsWhiteSpace( text[ position ] ) )
				position++;
		}
	}
}
