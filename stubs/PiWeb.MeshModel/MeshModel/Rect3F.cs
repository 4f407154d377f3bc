// Stand-in for the outside struct Zenlelio.WELVIREL.PiWeb.MeshModel.Rect3F: an axis-aligned box in single precision.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	public struct Rect3F : IEquatable<Rect3F>
	{
		public Rect3F( float x, float y, float z, float sizeX, float sizeY, float sizeZ )
		{
			X = x;
			Y = y;
			Z = z;
			SizeX = sizeX;
			SizeY = sizeY;
			SizeZ = sizeZ;
		}

		public static Rect3F Empty => new Rect3F( float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity );

		public float X { get; }
		public float Y { get; }
		public float Z { get; }
		public float SizeX { get; }
		public float SizeY { get; }
		public float SizeZ { get; }

		public bool IsEmpty => SizeX < 0 || SizeY < 0 || SizeZ < 0;

		/// <summary>
		/// The box around coordinate lists (x y z one after the other).
		/// </summary>
		public static Rect3F FromCoordinates( IEnumerable<float[]> coordinateLists )
		{
			float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
			float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
			var any = false;
			foreach( var data in coordinateLists )
				for( var i = 0; i + 2 < data.Length; i += 3 )
				{
					any = true;
					minX = Math.Min( minX, data[i] );
					minY = Math.Min( minY, data[i + 1] );
					minZ = Math.Min( minZ, data[i + 2] );
					maxX = Math.Max( maxX, data[i] );
					maxY = Math.Max( maxY, data[i + 1] );
					maxZ = Math.Max( maxZ, data[i + 2] );
				}

			return any ? new Rect3F( minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ ) : Empty;
		}

		public bool Equals( Rect3F other ) => X.Equals( other.X ) && Y.Equals( other.Y ) && Z.Equals( other.Z ) && SizeX.Equals( other.SizeX ) && SizeY.Equals( other.SizeY ) && SizeZ.Equals( other.SizeZ );
		public override bool Equals( object obj ) => obj is Rect3F other && Equals( other );
		public override int GetHashCode() => ( ( X.GetHashCode() * 397 ^ Y.GetHashCode() ) * 397 ^ Z.GetHashCode() ) * 397 ^ SizeX.GetHashCode();
	}
}
