// Stand-in for the data-service client library: the formula language of calculated characteristics. A formula is
// an arithmetic expression of numbers, characteristics ({path}, relative to the calculated characteristic, or
// {/absolute/path}), the operators + - * / ^, brackets and the functions abs, sqrt, exp, ln, log10, sin, cos, tan,
// asin, acos, atan, atan2, pow, min, max and round. Parse builds the tree; GetResult evaluates it with the values the
// caller gives for the characteristics (null where a value is missing, or the result is no finite number).
// (for the measurement service and the system variables of the Qdb data provider)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Calculation
{
	public sealed class MathInterpreter
	{
		#region members

		private static readonly Dictionary<string, Func<double[], double>> Functions = new Dictionary<string, Func<double[], double>>( StringComparer.OrdinalIgnoreCase )
		{
			{ "abs", a => Math.Abs( a[ 0 ] ) },
			{ "sqrt", a => Math.Sqrt( a[ 0 ] ) },
			{ "exp", a => Math.Exp( a[ 0 ] ) },
			{ "ln", a => Math.Log( a[ 0 ] ) },
			{ "log10", a => Math.Log10( a[ 0 ] ) },
			{ "sin", a => Math.Sin( a[ 0 ] ) },
			{ "cos", a => Math.Cos( a[ 0 ] ) },
			{ "tan", a => Math.Tan( a[ 0 ] ) },
			{ "asin", a => Math.Asin( a[ 0 ] ) },
			{ "acos", a => Math.Acos( a[ 0 ] ) },
			{ "atan", a => Math.Atan( a[ 0 ] ) },
			{ "atan2", a => Math.Atan2( a[ 0 ], a[ 1 ] ) },
			{ "pow", a => Math.Pow( a[ 0 ], a[ 1 ] ) },
			{ "min", a => a.Min() },
			{ "max", a => a.Max() },
			{ "round", a => a.Length > 1 ? Math.Round( a[ 0 ], (int)a[ 1 ] ) : Math.Round( a[ 0 ] ) },
			{ "+", a => a.Length == 1 ? a[ 0 ] : a[ 0 ] + a[ 1 ] },
			{ "-", a => a.Length == 1 ? -a[ 0 ] : a[ 0 ] - a[ 1 ] },
			{ "*", a => a[ 0 ] * a[ 1 ] },
			{ "/", a => a[ 0 ] / a[ 1 ] },
			{ "^", a => Math.Pow( a[ 0 ], a[ 1 ] ) }
		};

		private static readonly Dictionary<string, int[]> ArgumentCounts = new Dictionary<string, int[]>( StringComparer.OrdinalIgnoreCase )
		{
			{ "atan2", new[] { 2 } }, { "pow", new[] { 2 } }, { "round", new[] { 1, 2 } }, { "min", null }, { "max", null }
		};

		private readonly Func<PathInformation, ushort, DateTime?, object> _GetCharacteristicAttribute;

		private string _Formula;
		private int _Position;
		private PathInformation _BasePath;

		#endregion

		#region constructors

		/// <param name="getCharacteristicAttribute">Reads an attribute of a characteristic (at a time); kept for the callers, the formulas of this stand-in read values only.</param>
		public MathInterpreter( Func<PathInformation, ushort, DateTime?, object> getCharacteristicAttribute = null )
		{
			_GetCharacteristicAttribute = getCharacteristicAttribute;
		}

		#endregion

		#region properties

		/// <summary>The tree of the formula parsed last; null before the first successful parse.</summary>
		public MathElement ParseTree { get; private set; }

		#endregion

		#region methods

		/// <summary>Parses <paramref name="formula"/>, whose relative characteristic paths start at <paramref name="characteristicPath"/>; throws a <see cref="FormatException"/> for a formula it cannot read.</summary>
		public void Parse( string formula, PathInformation characteristicPath )
		{
			if( string.IsNullOrWhiteSpace( formula ) )
				throw new FormatException( "The formula is empty." );

			ParseTree = null;
			_Formula = formula;
			_Position = 0;
			_BasePath = characteristicPath ?? PathInformation.Root;

			var tree = ParseSum();
			SkipBlanks();
			if( _Position < _Formula.Length )
				throw Error( "unexpected '" + _Formula[ _Position ] + "'" );
			ParseTree = tree;
		}

		/// <summary>The characteristics that the parsed formula reads, each once, in the order they appear.</summary>
		public IEnumerable<PathInformation> GetDependentCharacteristics()
		{
			return Flatten( ParseTree ).OfType<Characteristic>().Select( c => c.Path ).Distinct().ToArray();
		}

		/// <summary>
		/// The value of the parsed formula, with <paramref name="getValue"/> giving the value of a characteristic; null where
		/// a value is missing or the result is no finite number.
		/// </summary>
		public double? GetResult( Func<PathInformation, double?> getValue, Func<ushort, double?> getMeasurementAttribute, DateTime? time )
		{
			if( ParseTree == null )
				throw new InvalidOperationException( "No formula has been parsed." );
			if( getValue == null )
				throw new ArgumentNullException( nameof( getValue ) );

			var result = Evaluate( ParseTree, getValue );
			return result.HasValue && !double.IsNaN( result.Value ) && !double.IsInfinity( result.Value ) ? result : null;
		}

		private static double? Evaluate( MathElement element, Func<PathInformation, double?> getValue )
		{
			switch( element )
			{
				case Number number:
					return number.Figure;
				case Characteristic characteristic:
					return getValue( characteristic.Path );
				case Function function:
					var arguments = new double[ function.Arguments.Length ];
					for( var i = 0; i < arguments.Length; i++ )
					{
						var value = Evaluate( function.Arguments[ i ], getValue );
						if( !value.HasValue )
							return null;
						arguments[ i ] = value.Value;
					}
					return Functions[ function.Name ]( arguments );
				default:
					return null;
			}
		}

		private static IEnumerable<MathElement> Flatten( MathElement element )
		{
			if( element == null )
				yield break;
			yield return element;
			foreach( var child in element.Arguments ?? new MathElement[ 0 ] )
				foreach( var item in Flatten( child ) )
					yield return item;
		}

		private MathElement ParseSum()
		{
			var left = ParseProduct();
			while( TryRead( '+', '-', out var op ) )
				left = new Function( op.ToString(), left, ParseProduct() );
			return left;
		}

		private MathElement ParseProduct()
		{
			var left = ParsePower();
			while( TryRead( '*', '/', out var op ) )
				left = new Function( op.ToString(), left, ParsePower() );
			return left;
		}

		private MathElement ParsePower()
		{
			var left = ParseUnary();
			return TryRead( '^', '^', out _ ) ? new Function( "^", left, ParsePower() ) : left;
		}

		private MathElement ParseUnary()
		{
			if( TryRead( '-', '+', out var op ) )
			{
				var operand = ParseUnary();
				return op == '+' ? operand : new Function( "-", operand );
			}
			return ParsePrimary();
		}

		private MathElement ParsePrimary()
		{
			SkipBlanks();
			if( _Position >= _Formula.Length )
				throw Error( "the formula ends too early" );

			var c = _Formula[ _Position ];
			if( c == '(' )
			{
				_Position++;
				var inner = ParseSum();
				Expect( ')' );
				return inner;
			}
			if( c == '{' )
				return ParseCharacteristic();
			if( char.IsDigit( c ) || c == '.' )
				return ParseNumber();
			if( char.IsLetter( c ) )
				return ParseFunction();
			throw Error( "unexpected '" + c + "'" );
		}

		private MathElement ParseNumber()
		{
			var start = _Position;
			while( _Position < _Formula.Length && ( char.IsDigit( _Formula[ _Position ] ) || _Formula[ _Position ] == '.' ) )
				_Position++;
			if( _Position < _Formula.Length && ( _Formula[ _Position ] == 'e' || _Formula[ _Position ] == 'E' ) )
			{
				var exponent = _Position + 1;
				if( exponent < _Formula.Length && ( _Formula[ exponent ] == '+' || _Formula[ exponent ] == '-' ) )
					exponent++;
				if( exponent < _Formula.Length && char.IsDigit( _Formula[ exponent ] ) )
				{
					_Position = exponent;
					while( _Position < _Formula.Length && char.IsDigit( _Formula[ _Position ] ) )
						_Position++;
				}
			}
			var text = _Formula.Substring( start, _Position - start );
			if( !double.TryParse( text, NumberStyles.Float, CultureInfo.InvariantCulture, out var figure ) )
				throw Error( "'" + text + "' is no number" );
			return new Number( figure );
		}

		private MathElement ParseFunction()
		{
			var start = _Position;
			while( _Position < _Formula.Length && ( char.IsLetterOrDigit( _Formula[ _Position ] ) || _Formula[ _Position ] == '_' ) )
				_Position++;
			var name = _Formula.Substring( start, _Position - start );
			if( !Functions.ContainsKey( name ) || !char.IsLetter( name[ 0 ] ) )
				throw Error( "unknown function '" + name + "'" );

			Expect( '(' );
			var arguments = new List<MathElement> { ParseSum() };
			while( TryRead( ',', ',', out _ ) )
				arguments.Add( ParseSum() );
			Expect( ')' );

			ArgumentCounts.TryGetValue( name, out var counts );
			if( ArgumentCounts.ContainsKey( name ) ? counts != null && !counts.Contains( arguments.Count ) : arguments.Count != 1 )
				throw Error( "wrong number of arguments for '" + name + "'" );
			return new Function( name.ToLowerInvariant(), arguments.ToArray() );
		}

		/// <summary>
		/// A path in braces, its names escaped as in <see cref="PathInformation.ToStringWithEscaping"/>. A relative path goes on
		/// from the calculated characteristic; the elements of an absolute path keep the kinds of the elements of that
		/// characteristic's path as far as they share names, and the others are characteristics.
		/// </summary>
		private MathElement ParseCharacteristic()
		{
			_Position++;
			var names = new List<string>();
			var current = new StringBuilder();
			var absolute = _Position < _Formula.Length && _Formula[ _Position ] == PathInformation.Delimiter;
			while( true )
			{
				if( _Position >= _Formula.Length )
					throw Error( "'}' is missing" );
				var c = _Formula[ _Position++ ];
				if( c == PathInformation.Escape && _Position < _Formula.Length )
					current.Append( _Formula[ _Position++ ] );
				else if( c == PathInformation.Delimiter || c == '}' )
				{
					if( current.Length > 0 )
						names.Add( current.ToString() );
					current.Clear();
					if( c == '}' )
						break;
				}
				else
					current.Append( c );
			}
			if( names.Count == 0 )
				throw Error( "a characteristic path is empty" );

			if( !absolute )
				return new Characteristic( new PathInformation( _BasePath.Concat( names.Select( PathElement.Char ) ) ) );

			var elements = new List<PathElement>();
			var sharing = true;
			var basePath = _BasePath.ToArray();
			for( var i = 0; i < names.Count; i++ )
			{
				sharing = sharing && i < basePath.Length && basePath[ i ].Value == names[ i ];
				elements.Add( sharing ? basePath[ i ] : PathElement.Char( names[ i ] ) );
			}
			return new Characteristic( new PathInformation( elements ) );
		}

		private bool TryRead( char first, char second, out char found )
		{
			SkipBlanks();
			found = _Position < _Formula.Length ? _Formula[ _Position ] : '\0';
			if( found != first && found != second )
				return false;
			_Position++;
			return true;
		}

		private void Expect( char c )
		{
			if( !TryRead( c, c, out _ ) )
				throw Error( "'" + c + "' is missing" );
		}

		private void SkipBlanks()
		{
			while( _Position < _Formula.Length && char.IsWhiteSpace( _Formula[ _Position ] ) )
				_Position++;
		}

		private FormatException Error( string message ) => new FormatException( $"Formula '{_Formula}', position {_Position + 1}: {message}." );

		#endregion
	}

	/// <summary>A node of a parsed formula; <see cref="Arguments"/> is null for numbers and characteristics.</summary>
	public abstract class MathElement
	{
		public MathElement[] Arguments { get; protected set; }
	}

	public sealed class Number : MathElement
	{
		public Number( double figure )
		{
			Figure = figure;
		}

		public double Figure { get; }
	}

	public sealed class Characteristic : MathElement
	{
		public Characteristic( PathInformation path )
		{
			Path = path;
		}

		public PathInformation Path { get; }
	}

	/// <summary>An operator (named "+", "-", "*", "/", "^"; "-" with one argument negates) or a function.</summary>
	public sealed class Function : MathElement
	{
		public Function( string name, params MathElement[] arguments )
		{
			Name = name;
			Arguments = arguments;
		}

		public string Name { get; }
	}
}
