// Stand-in for the outside geometry classes of Zenlelio.WELVIREL.PiWeb.MeshModel: triangle meshes, edges and the values
// attached to mesh vertices (for example deviations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	/// <summary>
	/// A triangle mesh. Coordinates are kept as floats (x, y, z per vertex) so that reading and writing mesh models needs no
	/// WPF; the WPF-typed members convert on use.
	/// </summary>
	public sealed class Mesh
	{
		public Mesh( int index, Point3D[] positions, Vector3D[] normals, int[] triangleIndices, string[] layer = null, Color? color = null )
			: this( index, MeshData.Flatten( positions ), MeshData.Flatten( normals ), triangleIndices, layer, color.HasValue ? MeshData.ToArgb( color.Value ) : (uint?)null )
		{
		}

		internal Mesh( int index, float[] positionData, float[] normalData, int[] triangleIndices, string[] layer, uint? argb )
		{
			Index = index;
			PositionData = positionData ?? new float[0];
			NormalData = normalData ?? new float[0];
			TriangleIndices = triangleIndices ?? new int[0];
			Layer = layer ?? new string[0];
			Argb = argb;
		}

		public int Index { get; }

		/// <summary>
		/// The vertex positions, x y z one after the other.
		/// </summary>
		public float[] PositionData { get; }

		/// <summary>
		/// The vertex normals, x y z one after the other.
		/// </summary>
		public float[] NormalData { get; }

		public int VertexCount => PositionData.Length / 3;

		public int[] TriangleIndices { get; }
		public string[] Layer { get; }

		internal uint? Argb { get; }

		public Point3D[] Positions => MeshData.ToPoints( PositionData );
		public Vector3D[] Normals => MeshData.ToVectors( NormalData );
		public Color? Color => Argb.HasValue ? MeshData.FromArgb( Argb.Value ) : (Color?)null;
	}

	/// <summary>
	/// A polyline of a mesh model (a feature edge).
	/// </summary>
	public sealed class Edge
	{
		public Edge( Point3D[] points, string[] layer = null, Color? color = null )
			: this( MeshData.Flatten( points ), layer, color.HasValue ? MeshData.ToArgb( color.Value ) : (uint?)null )
		{
		}

		internal Edge( float[] pointData, string[] layer, uint? argb )
		{
			PointData = pointData ?? new float[0];
			Layer = layer ?? new string[0];
			Argb = argb;
		}

		/// <summary>
		/// The points, x y z one after the other.
		/// </summary>
		public float[] PointData { get; }

		public string[] Layer { get; }

		internal uint? Argb { get; }

		public Point3D[] Points => MeshData.ToPoints( PointData );
		public Color? Color => Argb.HasValue ? MeshData.FromArgb( Argb.Value ) : (Color?)null;
	}

	internal static class MeshData
	{
		public static float[] Flatten( Point3D[] points )
		{
			if( points == null )
				return new float[0];
			var result = new float[points.Length * 3];
			for( var i = 0; i < points.Length; i++ )
			{
				result[3 * i] = (float)points[i].X;
				result[3 * i + 1] = (float)points[i].Y;
				result[3 * i + 2] = (float)points[i].Z;
			}

			return result;
		}

		public static float[] Flatten( Vector3D[] vectors )
		{
			if( vectors == null )
				return new float[0];
			var result = new float[vectors.Length * 3];
			for( var i = 0; i < vectors.Length; i++ )
			{
				result[3 * i] = (float)vectors[i].X;
				result[3 * i + 1] = (float)vectors[i].Y;
				result[3 * i + 2] = (float)vectors[i].Z;
			}

			return result;
		}

		public static Point3D[] ToPoints( float[] data )
		{
			var result = new Point3D[data.Length / 3];
			for( var i = 0; i < result.Length; i++ )
				result[i] = new Point3D( data[3 * i], data[3 * i + 1], data[3 * i + 2] );
			return result;
		}

		public static Vector3D[] ToVectors( float[] data )
		{
			var result = new Vector3D[data.Length / 3];
			for( var i = 0; i < result.Length; i++ )
				result[i] = new Vector3D( data[3 * i], data[3 * i + 1], data[3 * i + 2] );
			return result;
		}

		public static uint ToArgb( Color color ) => (uint)( color.A << 24 | color.R << 16 | color.G << 8 | color.B );

		public static Color FromArgb( uint argb ) => System.Windows.Media.Color.FromArgb( (byte)( argb >> 24 ), (byte)( argb >> 16 ), (byte)( argb >> 8 ), (byte)argb );
	}

	/// <summary>
	/// What a value list holds: its data type (for example "deviation"), the file it came from, its colour scale and unit.
	/// </summary>
	public sealed class MeshValueEntry
	{
		public const string DeviationDataType = "deviation";

		public MeshValueEntry( string dataType, string filename, ColorScale colorScale, string unit = null )
		{
			DataType = dataType ?? "";
			Filename = filename ?? "";
			ColorScale = colorScale;
			Unit = unit;
		}

		public string DataType { get; }
		public string Filename { get; }
		public ColorScale ColorScale { get; }
		public string Unit { get; }

		public bool IsDeviation => string.Equals( DataType, DeviationDataType, StringComparison.OrdinalIgnoreCase );
	}

	/// <summary>
	/// The values of one mesh, one per vertex (NaN where there is none).
	/// </summary>
	public sealed class MeshValue
	{
		public MeshValue( float[] values )
		{
			Values = values ?? new float[0];
		}

		public float[] Values { get; }
	}

	/// <summary>
	/// One set of vertex values for all meshes of a part, in mesh order.
	/// </summary>
	public sealed class MeshValueList
	{
		public MeshValueList( MeshValue[] meshValues, MeshValueEntry entry )
		{
			MeshValues = meshValues ?? new MeshValue[0];
			Entry = entry ?? throw new ArgumentNullException( nameof( entry ) );
		}

		public MeshValue[] MeshValues { get; }
		public MeshValueEntry Entry { get; }

		/// <summary>
		/// All values that are numbers.
		/// </summary>
		public IEnumerable<float> ValidValues => MeshValues.SelectMany( m => m.Values ).Where( v => !float.IsNaN( v ) );
	}
}
