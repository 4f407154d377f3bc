// Stand-in for the data-service client library: paths to and from text. The round trip text keeps the
// kinds of the elements: "PPC:/part/sub/char" (one letter per element, P part, C characteristic).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public static class PathHelper
	{
		/// <summary>A path of parts from "/a/b" or "a/b" (names escaped as by <see cref="PathInformation.ToStringWithEscaping"/>).</summary>
		public static PathInformation String2PartPathInformation( string path ) => new PathInformation( SplitNames( path ).Select( PathElement.Part ) );

		/// <summary>A path of characteristics from "/a/b" or "a/b".</summary>
		public static PathInformation String2CharPathInformation( string path ) => new PathInformation( SplitNames( path ).Select( PathElement.Char ) );

		public static string PathInformation2RoundtripString( PathInformation path )
		{
			if( path == null )
				return null;
			return new string( path.Select( e => e.Type == InspectionPlanEntity.Part ? 'P' : 'C' ).ToArray() ) + ":" + PathInformation.Delimiter + path.ToStringWithEscaping();
		}

		public static PathInformation RoundtripString2PathInformation( string text )
		{
			if( text == null )
				return null;
			var colon = text.IndexOf( ':' );
			if( colon < 0 )
				throw new FormatException( $"'{text}' is no round trip path." );
			var types = text.Substring( 0, colon );
			var names = SplitNames( text.Substring( colon + 1 ) );
			if( names.Count != types.Length )
				throw new FormatException( $"'{text}' names {names.Count} elements but has {types.Length} types." );
			return new PathInformation( names.Select( ( n, i ) => new PathElement( types[ i ] == 'P' ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic, n ) ) );
		}

		/// <summary>Splits at unescaped '/'; empty names (leading or trailing '/') are dropped.</summary>
		private static List<string> SplitNames( string path )
		{
			var result = new List<string>();
			if( string.IsNullOrEmpty( path ) )
				return result;
			var current = new StringBuilder();
			for( var i = 0; i < path.Length; i++ )
			{
				var c = path[ i ];
				if( c == PathInformation.Escape && i + 1 < path.Length )
					current.Append( path[ ++i ] );
				else if( c == PathInformation.Delimiter )
				{
					if( current.Length > 0 )
						result.Add( current.ToString() );
					current.Clear();
				}
				else
					current.Append( c );
			}
			if( current.Length > 0 )
				result.Add( current.ToString() );
			return result;
		}
	}
}
