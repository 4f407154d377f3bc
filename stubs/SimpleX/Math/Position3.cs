// Stand-in for the outside struct Zenlelio.DortaRa.SimpleX.Position3: a point in 3D space (single precision).
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public struct Position3 : IEquatable<Position3>
	{
		public Position3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Position3 Zeros => new Position3( 0, 0, 0 );

		public float X { get; }
		public float Y { get; }
		public float Z { get; }

		public static Direction3 operator -( Position3 a, Position3 b ) => new Direction3( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
		public static Position3 operator +( Position3 a, Direction3 b ) => new Position3( a.X + b.X, a.Y + b.Y, a.Z + b.Z );
		public static Position3 operator -( Position3 a, Direction3 b ) => new Position3( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
		public static bool operator ==( Position3 a, Position3 b ) => a.Equals( b );
		public static bool operator !=( Position3 a, Position3 b ) => !a.Equals( b );

		public bool Equals( Position3 other ) => X.Equals( other.X ) && Y.Equals( other.Y ) && Z.Equals( other.Z );
		public override bool Equals( object obj ) => obj is Position3 other && Equals( other );
		public override int GetHashCode() => ( X.GetHashCode() * 397 ^ Y.GetHashCode() ) * 397 ^ Z.GetHashCode();
		public override string ToString() => FormattableString.Invariant( $"({X}, {Y}, {Z})" );
	}
}
