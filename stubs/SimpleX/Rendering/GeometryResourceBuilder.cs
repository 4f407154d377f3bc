// Stand-in for the outside static class Zenlelio.DortaRa.SimpleX.GeometryResourceBuilder: builds the vertex and
// index lists of simple shapes (sphere, cone, circle, lines, meshes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.DortaRa.SimpleX
{
	public static class GeometryResourceBuilder
	{
		/// <summary>
		/// A sphere around the origin with the given number of slices (around Z) and stacks (pole to pole).
		/// </summary>
		public static MeshResource CreateSphere( float radius, uint slices, uint stacks )
		{
			slices = System.Math.Max( 3u, slices );
			stacks = System.Math.Max( 2u, stacks );
			var positions = new List<Position3>();
			var normals = new List<Direction3>();
			for( var i = 0; i <= stacks; i++ )
			{
				var theta = System.Math.PI * i / stacks;
				for( var j = 0; j <= slices; j++ )
				{
					var phi = 2 * System.Math.PI * j / slices;
					var n = new Direction3( (float)( System.Math.Sin( theta ) * System.Math.Cos( phi ) ), (float)( System.Math.Sin( theta ) * System.Math.Sin( phi ) ), (float)System.Math.Cos( theta ) );
					normals.Add( n );
					positions.Add( new Position3( n.X * radius, n.Y * radius, n.Z * radius ) );
				}
			}

			var indices = new List<int>();
			var row = (int)slices + 1;
			for( var i = 0; i < stacks; i++ )
				for( var j = 0; j < slices; j++ )
				{
					var a = i * row + j;
					var b = a + row;
					indices.AddRange( new[] { a, b, a + 1, a + 1, b, b + 1 } );
				}

			return new MeshResource( positions.ToArray(), normals.ToArray(), indices.ToArray() );
		}

		/// <summary>
		/// The mantle of a (truncated) cone along Z, from radius bottom at z = 0 to radius top at z = height,
		/// split into m rings and n facets.
		/// </summary>
		public static MeshResource CreateCone( float bottomRadius, float topRadius, float height, uint m, uint n )
		{
			m = System.Math.Max( 2u, m );
			n = System.Math.Max( 3u, n );
			var positions = new List<Position3>();
			var normals = new List<Direction3>();
			for( var i = 0; i < m; i++ )
			{
				var t = (float)i / ( m - 1 );
				var r = bottomRadius + ( topRadius - bottomRadius ) * t;
				for( var j = 0; j <= n; j++ )
				{
					var phi = 2 * System.Math.PI * j / n;
					var c = (float)System.Math.Cos( phi );
					var s = (float)System.Math.Sin( phi );
					positions.Add( new Position3( r * c, r * s, height * t ) );
					normals.Add( Math.Normalize( new Direction3( height * c, height * s, bottomRadius - topRadius ) ) );
				}
			}

			var indices = new List<int>();
			var row = (int)n + 1;
			for( var i = 0; i < m - 1; i++ )
				for( var j = 0; j < n; j++ )
				{
					var a = i * row + j;
					var b = a + row;
					indices.AddRange( new[] { a, a + 1, b, a + 1, b + 1, b } );
				}

			return new MeshResource( positions.ToArray(), normals.ToArray(), indices.ToArray() );
		}

		/// <summary>
		/// A cone with its base circle at z = 0 and its apex at z = height; height 0 gives a flat disc.
		/// </summary>
		public static MeshResource CreateCone( float radius, float height, uint n )
		{
			n = System.Math.Max( 3u, n );
			var positions = new List<Position3> { new Position3( 0, 0, height ) };
			var normals = new List<Direction3> { new Direction3( 0, 0, height >= 0 ? 1 : -1 ) };
			for( var j = 0; j < n; j++ )
			{
				var phi = 2 * System.Math.PI * j / n;
				var c = (float)System.Math.Cos( phi );
				var s = (float)System.Math.Sin( phi );
				positions.Add( new Position3( radius * c, radius * s, 0 ) );
				normals.Add( Math.Normalize( new Direction3( height * c, height * s, radius ) ) );
			}

			var indices = new List<int>();
			for( var j = 0; j < n; j++ )
				indices.AddRange( new[] { 0, 1 + j, 1 + ( j + 1 ) % (int)n } );

			return new MeshResource( positions.ToArray(), normals.ToArray(), indices.ToArray() );
		}

		/// <summary>
		/// A closed circle of n segments in the XY plane around the origin.
		/// </summary>
		public static LineResource CreateCircle( float radius, uint n )
		{
			n = System.Math.Max( 3u, n );
			var positions = new Position3[n];
			for( var j = 0; j < n; j++ )
			{
				var phi = 2 * System.Math.PI * j / n;
				positions[j] = new Position3( (float)( radius * System.Math.Cos( phi ) ), (float)( radius * System.Math.Sin( phi ) ), 0 );
			}

			var indices = new List<int>();
			for( var j = 0; j < n; j++ )
				indices.AddRange( new[] { j, ( j + 1 ) % (int)n } );
			return new LineResource( positions, indices.ToArray() );
		}

		public static LineResource CreateLine( Position3 start, Position3 end )
		{
			return new LineResource( new[] { start, end }, new[] { 0, 1 } );
		}

		/// <summary>
		/// An open polyline through the points in their order.
		/// </summary>
		public static LineResource CreateLine( IEnumerable<Position3> points )
		{
			var positions = points.ToArray();
			var indices = new List<int>();
			for( var i = 0; i + 1 < positions.Length; i++ )
				indices.AddRange( new[] { i, i + 1 } );
			return new LineResource( positions, indices.ToArray() );
		}

		public static MeshResource CreateMesh( Position3[] positions, int[] indices )
		{
			return new MeshResource( positions, ComputeNormals( positions, indices ), indices );
		}

		public static ColoredMeshResource CreateMesh( Position3[] positions, Color4[] colors, int[] indices )
		{
			return new ColoredMeshResource( positions, ComputeNormals( positions, indices ), colors, indices );
		}

		public static ColoredMeshResource CreateMesh( Position3[] positions, Direction3[] normals, Color4[] colors, int[] indices )
		{
			return new ColoredMeshResource( positions, normals, colors, indices );
		}

		public static TexturedMeshResource CreateMesh( Position3[] positions, Position2[] textureCoordinates, int[] indices )
		{
			return new TexturedMeshResource( positions, ComputeNormals( positions, indices ), textureCoordinates, indices );
		}

		/// <summary>
		/// Gives the mesh vertex colours; the first colour set is used.
		/// </summary>
		public static ColoredMeshResource AttachColors( MeshResource mesh, Color4[][] colorSets )
		{
			var colors = colorSets?.FirstOrDefault() ?? new Color4[0];
			if( colors.Length != mesh.Positions.Length )
				throw new ArgumentException( "The colour count does not match the vertex count.", nameof( colorSets ) );
			return new ColoredMeshResource( mesh.Positions, mesh.Normals, colors, mesh.Indices );
		}

		private static Direction3[] ComputeNormals( Position3[] positions, int[] indices )
		{
			var sums = new Direction3[positions.Length];
			for( var i = 0; i + 2 < indices.Length; i += 3 )
			{
				var a = positions[indices[i]];
				var b = positions[indices[i + 1]];
				var c = positions[indices[i + 2]];
				var n = Math.Cross( b - a, c - a );
				sums[indices[i]] += n;
				sums[indices[i + 1]] += n;
				sums[indices[i + 2]] += n;
			}

			return sums.Select( s => (Direction3)Math.Normalize( s ) ).ToArray();
		}
	}
}
