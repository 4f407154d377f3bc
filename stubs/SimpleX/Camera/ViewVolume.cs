// Stand-in for the outside structs Zenlelio.DortaRa.SimpleX.ViewVolume and ViewPort: the box a camera sees (in view
// coordinates) and the pixel size of the output.
namespace Zenlelio.DortaRa.SimpleX
{
	public struct ViewVolume
	{
		public ViewVolume( float minX, float maxX, float minY, float maxY, float minZ, float maxZ )
		{
			MinX = minX;
			MaxX = maxX;
			MinY = minY;
			MaxY = maxY;
			MinZ = minZ;
			MaxZ = maxZ;
		}

		public float MinX { get; }
		public float MaxX { get; }
		public float MinY { get; }
		public float MaxY { get; }
		public float MinZ { get; }
		public float MaxZ { get; }

		public float WidthX => MaxX - MinX;
		public float WidthY => MaxY - MinY;
		public float WidthZ => MaxZ - MinZ;
	}

	public struct ViewPort
	{
		public ViewPort( uint width, uint height )
		{
			Width = width;
			Height = height;
		}

		public uint Width { get; }
		public uint Height { get; }
	}
}
