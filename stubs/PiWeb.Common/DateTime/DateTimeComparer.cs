// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.DateTime.DateTimeComparer: orders dates by the instant
// they stand for, so a local and a UTC date of the same moment compare equal.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	public class DateTimeComparer : IComparer<System.DateTime>
	{
		public static readonly DateTimeComparer Default = new DateTimeComparer();

		public int Compare( System.DateTime x, System.DateTime y )
		{
			return ToUniversal( x ).CompareTo( ToUniversal( y ) );
		}

		private static System.DateTime ToUniversal( System.DateTime value )
		{
			// The extremes stand for "no date" and are kept as they are.
			if( value == System.DateTime.MinValue || value == System.DateTime.MaxValue )
				return value;
			return value.Kind == System.DateTimeKind.Utc ? value : value.ToUniversalTime();
		}
	}
}
