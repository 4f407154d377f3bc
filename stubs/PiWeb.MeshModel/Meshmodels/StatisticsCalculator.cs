// Stand-in for the outside static class Zenlelio.WELVIREL.PiWeb.Meshmodels.StatisticsCalculator: per-vertex statistics
// over the deviation value lists of a mesh model part (mean, minimum, maximum, range, standard deviation, variance,
// Cm and Cmk for a tolerance).
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	public static class StatisticsCalculator
	{
		public static readonly string[] StatisticsDataTypes = { "mean", "minimum", "maximum", "range", "standarddeviation", "variance", "cm", "cmk" };

		/// <summary>
		/// The part with value lists of the given statistics data types (all when none are given) computed from its
		/// deviation lists; existing lists of those types are replaced. Cm and Cmk use the tolerance lower..upper.
		/// </summary>
		public static MeshModelPart CalculateStatisticsInplace( MeshModelPart part, float lowerTolerance, float upperTolerance, params string[] dataTypes )
		{
			if( part == null )
				throw new ArgumentNullException( nameof( part ) );

			var types = ( dataTypes == null || dataTypes.Length == 0 ? StatisticsDataTypes : dataTypes ).Where( t => StatisticsDataTypes.Contains( t ) ).Distinct().ToArray();
			var deviations = part.GetMeshValueLists( MeshValueEntry.DeviationDataType ).ToArray();
			if( deviations.Length == 0 || types.Length == 0 )
				return part;

			var unit = deviations[0].Entry.Unit;
			var results = new List<MeshValueList>( part.MeshValues.Where( v => !types.Contains( v.Entry.DataType ) ) );
			foreach( var type in types )
			{
				var meshValues = new MeshValue[part.Meshes.Length];
				for( var m = 0; m < meshValues.Length; m++ )
				{
					var count = part.Meshes[m].VertexCount;
					var values = new float[count];
					for( var v = 0; v < count; v++ )
						values[v] = Calculate( type, Collect( deviations, m, v ), lowerTolerance, upperTolerance );
					meshValues[m] = new MeshValue( values );
				}

				var isDimensionless = type == "cm" || type == "cmk";
				results.Add( new MeshValueList( meshValues, new MeshValueEntry( type, "", null, isDimensionless ? null : unit ) ) );
			}

			return new MeshModelPart( part.Metadata, part.Meshes, part.Edges, results, part.Thumbnail );
		}

		private static List<float> Collect( MeshValueList[] lists, int mesh, int vertex )
		{
			var result = new List<float>( lists.Length );
			foreach( var list in lists )
			{
				if( mesh >= list.MeshValues.Length )
					continue;
				var values = list.MeshValues[mesh].Values;
				if( vertex < values.Length && !float.IsNaN( values[vertex] ) )
					result.Add( values[vertex] );
			}

			return result;
		}

		private static float Calculate( string type, List<float> values, float lower, float upper )
		{
			if( values.Count == 0 )
				return float.NaN;

			var mean = values.Average();
			var variance = values.Count > 1 ? values.Sum( v => ( v - mean ) * ( v - mean ) ) / ( values.Count - 1 ) : 0f;
			var sigma = (float)Math.Sqrt( variance );
			switch( type )
			{
				case "mean": return mean;
				case "minimum": return values.Min();
				case "maximum": return values.Max();
				case "range": return values.Max() - values.Min();
				case "standarddeviation": return sigma;
				case "variance": return variance;
				case "cm": return sigma > 0 ? ( upper - lower ) / ( 6 * sigma ) : float.NaN;
				case "cmk": return sigma > 0 ? Math.Min( upper - mean, mean - lower ) / ( 3 * sigma ) : float.NaN;
				default: return float.NaN;
			}
		}
	}
}
