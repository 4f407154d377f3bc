// Stand-in for the data-service client library: functions of calculated characteristics.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Calculation
{
	public static class OprFunctions
	{
		/// <summary>
		/// The distance from point 1 to point 2 (each given as x, y, z) along the direction "X", "Y" or "Z", or their
		/// spatial distance for "E". A point's actual coordinates are used where given, else its nominal ones;
		/// null if a needed coordinate is missing or the direction is unknown.
		/// </summary>
		public static double? Calc_Pt_Dist( string direction, double?[] nominal1, double?[] actual1, double?[] nominal2, double?[] actual2 )
		{
			double? Coordinate( double?[] actual, double?[] nominal, int index ) => ( actual != null && actual.Length > index ? actual[ index ] : null ) ?? ( nominal != null && nominal.Length > index ? nominal[ index ] : null );
			double? Difference( int index ) => Coordinate( actual2, nominal2, index ) - Coordinate( actual1, nominal1, index );

			switch( direction?.ToUpperInvariant() )
			{
				case "X": return Difference( 0 );
				case "Y": return Difference( 1 );
				case "Z": return Difference( 2 );
				case "E":
					var dx = Difference( 0 );
					var dy = Difference( 1 );
					var dz = Difference( 2 );
					return dx.HasValue && dy.HasValue && dz.HasValue ? Math.Sqrt( dx.Value * dx.Value + dy.Value * dy.Value + dz.Value * dz.Value ) : (double?)null;
				default:
					return null;
			}
		}
	}
}
