// Stand-in for the outside statistics library: helpers on the values of a statistical evaluation.
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Statistics.Extensions
{
	public static class StatisticsEvaluationContextExtensions
	{
		/// <summary>The decimals to show the values with: those of the characteristic, else the most that a value has.</summary>
		public static int GetSampleDecimals( this StatisticsEvaluationContext context )
		{
			return context.Characteristic.Decimals ?? context.Values.Select( v => v.ToString( "R", CultureInfo.InvariantCulture ) ).Select( t => t.Contains( "E" ) || !t.Contains( "." ) ? 0 : t.Length - t.IndexOf( '.' ) - 1 ).DefaultIfEmpty( 0 ).Max();
		}
	}
}
