// Stand-in for the outside geometry resources of Zenlelio.DortaRa.SimpleX (meshes and lines). They keep their
// vertices and indices; nothing is uploaded to a graphics device.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.DortaRa.SimpleX
{
	public abstract class GeometryResource
	{
		protected GeometryResource( Position3[] positions, int[] indices )
		{
			Positions = positions ?? new Position3[0];
			Indices = indices ?? new int[0];
		}

		public Position3[] Positions { get; }

		public int[] Indices { get; }
	}

	public class MeshResource : GeometryResource
	{
		public MeshResource( Position3[] positions, Direction3[] normals, int[] indices ) : base( positions, indices )
		{
			Normals = normals;
		}

		public Direction3[] Normals { get; }
	}

	public class ColoredMeshResource : MeshResource
	{
		public ColoredMeshResource( Position3[] positions, Direction3[] normals, Color4[] colors, int[] indices ) : base( positions, normals, indices )
		{
			Colors = colors;
		}

		public Color4[] Colors { get; }
	}

	public class TexturedMeshResource : MeshResource
	{
		public TexturedMeshResource( Position3[] positions, Direction3[] normals, Position2[] textureCoordinates, int[] indices ) : base( positions, normals, indices )
		{
			TextureCoordinates = textureCoordinates;
		}

		public Position2[] TextureCoordinates { get; }
	}

	/// <summary>
	/// A polyline; the indices list the segments as pairs of vertices.
	/// </summary>
	public class LineResource : GeometryResource
	{
		public LineResource( Position3[] positions, int[] indices ) : base( positions, indices )
		{
		}
	}
}
