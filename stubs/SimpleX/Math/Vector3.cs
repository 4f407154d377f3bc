// Stand-in for the outside structs Zenlelio.DortaRa.SimpleX.Vector3 and Position2: plain coordinate tuples.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public struct Vector3 : IEquatable<Vector3>
	{
		public Vector3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float X { get; }
		public float Y { get; }
		public float Z { get; }

		public bool Equals( Vector3 other ) => X.Equals( other.X ) && Y.Equals( other.Y ) && Z.Equals( other.Z );
		public override bool Equals( object obj ) => obj is Vector3 other && Equals( other );
		public override int GetHashCode() => ( X.GetHashCode() * 397 ^ Y.GetHashCode() ) * 397 ^ Z.GetHashCode();
	}

	/// <summary>
	/// A 2D position, used as texture coordinate.
	/// </summary>
	public struct Position2
	{
		public Position2( float x, float y )
		{
			X = x;
			Y = y;
		}

		public float X { get; }
		public float Y { get; }
	}
}
