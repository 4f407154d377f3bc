// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.DateTime.DateTimeRelative: a date given relative to now,
// as a signed count of a unit (Offset -2 with Days: two days ago). Its text form is the count followed by the unit letter,
// e.g. "-2d"; search conditions carry it in place of a date.
using System;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	public class DateTimeRelative
	{
		private const string UnitLetters = "?mhdwMy";

		public int Offset { get; set; }

		public TimeSpanInterval Interval { get; set; }

		/// <summary>The date that this relative date stands for, counted from <paramref name="now"/>.</summary>
		public System.DateTime ToDateTime( System.DateTime now )
		{
			switch( Interval )
			{
				case TimeSpanInterval.Minutes: return now.AddMinutes( Offset );
				case TimeSpanInterval.Hours: return now.AddHours( Offset );
				case TimeSpanInterval.Days: return now.AddDays( Offset );
				case TimeSpanInterval.Weeks: return now.AddDays( 7.0 * Offset );
				case TimeSpanInterval.Months: return now.AddMonths( Offset );
				case TimeSpanInterval.Years: return now.AddYears( Offset );
				default: throw new InvalidOperationException( "The relative date has no unit." );
			}
		}

		public override string ToString()
		{
			return Offset.ToString( CultureInfo.InvariantCulture ) + UnitLetters[ (int)Interval ];
		}

		/// <summary>Reads the text form ("-2d"); false for any other text, e.g. a plain date.</summary>
		public static bool TryParse( string text, out DateTimeRelative result )
		{
			result = null;
			text = text?.Trim();
			if( string.IsNullOrEmpty( text ) || text.Length < 2 )
				return false;

			var unit = UnitLetters.IndexOf( text[ text.Length - 1 ] );
			if( unit <= 0 || !int.TryParse( text.Substring( 0, text.Length - 1 ), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var offset ) )
				return false;

			result = new DateTimeRelative { Offset = offset, Interval = (TimeSpanInterval)unit };
			return true;
		}
	}
}
