// Stand-in for the data-service client library: sorts and compares inspection plan paths element by element
// (a shorter path first, parts before characteristics, names in natural order of the current culture).
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Common
{
	public sealed class PathInformationComparer : IComparer<PathInformation>, IEqualityComparer<PathInformation>
	{
		public static PathInformationComparer Default { get; } = new PathInformationComparer();

		public int Compare( PathInformation x, PathInformation y )
		{
			if( ReferenceEquals( x, y ) )
				return 0;
			if( x is null )
				return -1;
			if( y is null )
				return 1;
			for( var i = 0; i < Math.Min( x.Count, y.Count ); i++ )
			{
				var result = x[ i ].Type.CompareTo( y[ i ].Type );
				if( result == 0 )
					result = StringComparer.CurrentCultureIgnoreCase.Compare( x[ i ].Value, y[ i ].Value );
				if( result == 0 )
					result = string.CompareOrdinal( x[ i ].Value, y[ i ].Value );
				if( result != 0 )
					return result;
			}
			return x.Count.CompareTo( y.Count );
		}

		public bool Equals( PathInformation x, PathInformation y ) => x == y;

		public int GetHashCode( PathInformation obj ) => obj?.GetHashCode() ?? 0;
	}
}
