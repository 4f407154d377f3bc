// Stand-in for the outside statistics library: the Nelson rules, patterns of a value series against its mean and standard deviation that signal a process out of control.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules
{
	/// <summary>The Nelson rules by their number.</summary>
	public enum NelsonRuleType
	{
		/// <summary>One value more than 3 sigma from the mean.</summary>
		Rule1 = 1,
		/// <summary>Nine values in a row on one side of the mean.</summary>
		Rule2 = 2,
		/// <summary>Six values in a row steadily rising or falling.</summary>
		Rule3 = 3,
		/// <summary>Fourteen values in a row alternating up and down.</summary>
		Rule4 = 4,
		/// <summary>Two of three values in a row more than 2 sigma from the mean, on one side.</summary>
		Rule5 = 5,
		/// <summary>Four of five values in a row more than 1 sigma from the mean, on one side.</summary>
		Rule6 = 6,
		/// <summary>Fifteen values in a row within 1 sigma of the mean.</summary>
		Rule7 = 7,
		/// <summary>Eight values in a row more than 1 sigma from the mean, on either side.</summary>
		Rule8 = 8
	}

	/// <summary>The series that the rules check: the items in their order, and the statistics of their values.</summary>
	public class NelsonRuleEvaluationContext<T>
	{
		public NelsonRuleEvaluationContext( IEnumerable<T> items, Func<IList<T>, StatisticsEvaluationContext> createContext )
		{
			Items = items?.ToArray() ?? new T[ 0 ];
			Statistics = Items.Count > 0 ? createContext( Items ) : null;
		}

		public IList<T> Items { get; }

		/// <summary>The values of the items, in their order, with their mean and standard deviation; null without items.</summary>
		public StatisticsEvaluationContext Statistics { get; }
	}

	public static class NelsonRule
	{
		public static string GetName( NelsonRuleType rule ) => rule.ToString();

		public static string GetDescription( NelsonRuleType rule )
		{
			switch( rule )
			{
				case NelsonRuleType.Rule1:
					return "1: one value beyond 3 sigma";
				case NelsonRuleType.Rule2:
					return "2: nine values on one side of the mean";
				case NelsonRuleType.Rule3:
					return "3: six values steadily rising or falling";
				case NelsonRuleType.Rule4:
					return "4: fourteen values alternating up and down";
				case NelsonRuleType.Rule5:
					return "5: two of three values beyond 2 sigma";
				case NelsonRuleType.Rule6:
					return "6: four of five values beyond 1 sigma";
				case NelsonRuleType.Rule7:
					return "7: fifteen values within 1 sigma";
				case NelsonRuleType.Rule8:
					return "8: eight values beyond 1 sigma on either side";
				default:
					return rule.ToString();
			}
		}

		/// <summary>The items that end a run of values violating the rule; empty when the rule holds.</summary>
		public static IReadOnlyList<T> Calculate<T>( NelsonRuleType rule, NelsonRuleEvaluationContext<T> context )
		{
			var statistics = context?.Statistics;
			var result = new List<T>();
			if( statistics == null || statistics.Count != context.Items.Count )
				return result;

			var values = statistics.Values;
			var mean = StatisticsEvaluation.Mean( statistics );
			var sigma = StatisticsEvaluation.Sigma( statistics );
			if( double.IsNaN( sigma ) )
				return result;

			// the distance of each value from the mean, in standard deviations
			var z = values.Select( v => sigma > 0 ? ( v - mean ) / sigma : 0 ).ToArray();
			for( var i = 0; i < z.Length; i++ )
			{
				if( Violates( rule, z, values, i ) )
					result.Add( context.Items[ i ] );
			}
			return result;
		}

		/// <summary>Whether the run of values that ends at <paramref name="end"/> violates the rule.</summary>
		private static bool Violates( NelsonRuleType rule, double[] z, IReadOnlyList<double> values, int end )
		{
			switch( rule )
			{
				case NelsonRuleType.Rule1:
					return Math.Abs( z[ end ] ) > 3;
				case NelsonRuleType.Rule2:
					return Run( z, end, 9, ( i, v ) => v > 0 ) || Run( z, end, 9, ( i, v ) => v < 0 );
				case NelsonRuleType.Rule3:
					return Run( z, end, 5, ( i, v ) => values[ i + 1 ] > values[ i ], 1 ) || Run( z, end, 5, ( i, v ) => values[ i + 1 ] < values[ i ], 1 );
				case NelsonRuleType.Rule4:
					return Run( z, end, 12, ( i, v ) => ( values[ i + 2 ] - values[ i + 1 ] ) * ( values[ i + 1 ] - values[ i ] ) < 0, 2 );
				case NelsonRuleType.Rule5:
					return Count( z, end, 3, v => v > 2 ) >= 2 || Count( z, end, 3, v => v < -2 ) >= 2;
				case NelsonRuleType.Rule6:
					return Count( z, end, 5, v => v > 1 ) >= 4 || Count( z, end, 5, v => v < -1 ) >= 4;
				case NelsonRuleType.Rule7:
					return Run( z, end, 15, ( i, v ) => Math.Abs( v ) < 1 );
				case NelsonRuleType.Rule8:
					return Run( z, end, 8, ( i, v ) => Math.Abs( v ) > 1 );
				default:
					return false;
			}
		}

		/// <summary>Whether the condition holds for the <paramref name="length"/> positions before <paramref name="end"/> minus <paramref name="lookAhead"/>, each with the values that follow it.</summary>
		private static bool Run( double[] z, int end, int length, Func<int, double, bool> condition, int lookAhead = 0 )
		{
			var start = end - lookAhead - length + 1;
			if( start < 0 )
				return false;
			for( var i = start; i <= end - lookAhead; i++ )
			{
				if( !condition( i, z[ i ] ) )
					return false;
			}
			return true;
		}

		private static int Count( double[] z, int end, int length, Func<double, bool> condition )
		{
			return end + 1 < length ? 0 : z.Skip( end - length + 1 ).Take( length ).Count( condition );
		}
	}
}
