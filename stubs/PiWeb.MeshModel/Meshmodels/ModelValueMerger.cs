// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Meshmodels.ModelValueMerger: moves the value lists of other
// parts (with other triangulations) onto the vertices of a reference part, taking for each reference vertex the value
// of the nearest vertex within the search distance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	/// <summary>
	/// Thrown when the values of models cannot be mapped onto the reference model.
	/// </summary>
	public class ModelValueMergeException : Exception
	{
		public ModelValueMergeException( string message, IEnumerable<MeshModelPart> models ) : base( message )
		{
			Models = ( models ?? Enumerable.Empty<MeshModelPart>() ).ToArray();
		}

		/// <summary>
		/// The models whose values could be merged (the reference and all that did not fail).
		/// </summary>
		public IReadOnlyList<MeshModelPart> Models { get; }
	}

	public sealed class ModelValueMerger
	{
		private readonly string _DataType;
		private readonly double _MaxDistance;
		private readonly double _MaxNormalDistance;

		/// <param name="dataType">The data type of the value lists to merge.</param>
		/// <param name="maxDistance">The largest distance from a reference vertex a value is taken from.</param>
		/// <param name="maxNormalDistance">The largest distance along the reference normal.</param>
		public ModelValueMerger( string dataType, double maxDistance, double maxNormalDistance )
		{
			_DataType = dataType;
			_MaxDistance = maxDistance;
			_MaxNormalDistance = maxNormalDistance;
		}

		public IProgress<double> Progress { get; set; }

		public CancellationToken CancellationToken { get; set; }

		/// <summary>
		/// The reference part with its own value lists of the data type followed by those of the other parts, mapped onto
		/// its vertices (NaN where no vertex is near enough).
		/// </summary>
		public MeshModelPart CreateCombinedModel( MeshModelPart reference, params MeshModelPart[] others )
		{
			if( reference == null )
				throw new ArgumentNullException( nameof( reference ) );

			others = others ?? new MeshModelPart[0];
			var lists = new List<MeshValueList>( reference.GetMeshValueLists( _DataType ) );
			var failed = new List<MeshModelPart>();
			var merged = new List<MeshModelPart> { reference };
			for( var i = 0; i < others.Length; i++ )
			{
				CancellationToken.ThrowIfCancellationRequested();
				var other = others[i];
				var index = new VertexIndex( other, _MaxDistance );
				foreach( var list in other.GetMeshValueLists( _DataType ) )
				{
					var mapped = MapValues( reference, index, list );
					if( list.ValidValues.Any() && mapped.All( m => m.Values.All( float.IsNaN ) ) )
					{
						failed.Add( other );
						break;
					}

					lists.Add( new MeshValueList( mapped, list.Entry ) );
				}

				if( !failed.Contains( other ) )
					merged.Add( other );
				Progress?.Report( (double)( i + 1 ) / others.Length );
			}

			if( failed.Count > 0 )
				throw new ModelValueMergeException( "The values of " + string.Join( ", ", failed.Select( f => "'" + f.Metadata.Name + "'" ) ) + " lie too far from the reference model to be merged.", merged );

			var kept = reference.MeshValues.Where( v => !string.Equals( v.Entry.DataType, _DataType, StringComparison.OrdinalIgnoreCase ) );
			return new MeshModelPart( reference.Metadata, reference.Meshes, reference.Edges, kept.Concat( lists ), reference.Thumbnail );
		}

		private MeshValue[] MapValues( MeshModelPart reference, VertexIndex index, MeshValueList source )
		{
			var result = new MeshValue[reference.Meshes.Length];
			for( var m = 0; m < reference.Meshes.Length; m++ )
			{
				var mesh = reference.Meshes[m];
				var values = new float[mesh.VertexCount];
				for( var v = 0; v < values.Length; v++ )
				{
					var p = new[] { mesh.PositionData[3 * v], mesh.PositionData[3 * v + 1], mesh.PositionData[3 * v + 2] };
					var n = 3 * v + 2 < mesh.NormalData.Length ? new[] { mesh.NormalData[3 * v], mesh.NormalData[3 * v + 1], mesh.NormalData[3 * v + 2] } : new float[3];
					values[v] = index.TryFindNearest( p, n, _MaxDistance, _MaxNormalDistance, out var hit ) && hit.mesh < source.MeshValues.Length && hit.vertex < source.MeshValues[hit.mesh].Values.Length
						? source.MeshValues[hit.mesh].Values[hit.vertex]
						: float.NaN;
				}

				result[m] = new MeshValue( values );
			}

			return result;
		}

		/// <summary>
		/// The vertices of a part in grid cells as large as the search distance.
		/// </summary>
		private sealed class VertexIndex
		{
			private readonly double _CellSize;
			private readonly Dictionary<(long, long, long), List<(float x, float y, float z, int mesh, int vertex)>> _Cells = new Dictionary<(long, long, long), List<(float, float, float, int, int)>>();

			public VertexIndex( MeshModelPart part, double cellSize )
			{
				_CellSize = Math.Max( cellSize, 1e-9 );
				for( var m = 0; m < part.Meshes.Length; m++ )
				{
					var data = part.Meshes[m].PositionData;
					for( var v = 0; 3 * v + 2 < data.Length; v++ )
					{
						var key = Key( data[3 * v], data[3 * v + 1], data[3 * v + 2] );
						if( !_Cells.TryGetValue( key, out var list ) )
							_Cells[key] = list = new List<(float, float, float, int, int)>();
						list.Add( (data[3 * v], data[3 * v + 1], data[3 * v + 2], m, v) );
					}
				}
			}

			private (long, long, long) Key( double x, double y, double z ) => ( (long)Math.Floor( x / _CellSize ), (long)Math.Floor( y / _CellSize ), (long)Math.Floor( z / _CellSize ) );

			public bool TryFindNearest( float[] p, float[] normal, double maxDistance, double maxNormalDistance, out (int mesh, int vertex) hit )
			{
				hit = default;
				var best = double.MaxValue;
				var normalLength = Math.Sqrt( normal[0] * normal[0] + normal[1] * normal[1] + normal[2] * normal[2] );
				var (kx, ky, kz) = Key( p[0], p[1], p[2] );
				for( var x = kx - 1; x <= kx + 1; x++ )
					for( var y = ky - 1; y <= ky + 1; y++ )
						for( var z = kz - 1; z <= kz + 1; z++ )
						{
							if( !_Cells.TryGetValue( (x, y, z), out var list ) )
								continue;
							foreach( var c in list )
							{
								double dx = c.x - p[0], dy = c.y - p[1], dz = c.z - p[2];
								var distance = Math.Sqrt( dx * dx + dy * dy + dz * dz );
								var along = normalLength > 0 ? Math.Abs( dx * normal[0] + dy * normal[1] + dz * normal[2] ) / normalLength : 0;
								if( distance > maxDistance || along > maxNormalDistance || distance >= best )
									continue;
								best = distance;
								hit = (c.mesh, c.vertex);
							}
						}

				return best < double.MaxValue;
			}
		}
	}
}
