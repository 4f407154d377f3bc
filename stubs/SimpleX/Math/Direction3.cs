// Stand-in for the outside structs Zenlelio.DortaRa.SimpleX.Direction3 and UnitDirection3: a free direction vector and a normalized one.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public struct Direction3 : IEquatable<Direction3>
	{
		public Direction3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float X { get; }
		public float Y { get; }
		public float Z { get; }

		public float Length => (float)System.Math.Sqrt( X * X + Y * Y + Z * Z );

		/// <summary>
		/// The direction scaled to length one.
		/// </summary>
		public UnitDirection3 Normalize() => UnitDirection3.Normalize( X, Y, Z );

		public static Direction3 operator +( Direction3 a, Direction3 b ) => new Direction3( a.X + b.X, a.Y + b.Y, a.Z + b.Z );
		public static Direction3 operator -( Direction3 a, Direction3 b ) => new Direction3( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
		public static Direction3 operator -( Direction3 a ) => new Direction3( -a.X, -a.Y, -a.Z );
		public static Direction3 operator *( Direction3 a, float s ) => new Direction3( a.X * s, a.Y * s, a.Z * s );
		public static Direction3 operator *( float s, Direction3 a ) => a * s;
		public static bool operator ==( Direction3 a, Direction3 b ) => a.Equals( b );
		public static bool operator !=( Direction3 a, Direction3 b ) => !a.Equals( b );

		public bool Equals( Direction3 other ) => X.Equals( other.X ) && Y.Equals( other.Y ) && Z.Equals( other.Z );
		public override bool Equals( object obj ) => obj is Direction3 other && Equals( other );
		public override int GetHashCode() => ( X.GetHashCode() * 397 ^ Y.GetHashCode() ) * 397 ^ Z.GetHashCode();
		public override string ToString() => FormattableString.Invariant( $"({X}, {Y}, {Z})" );
	}

	public struct UnitDirection3 : IEquatable<UnitDirection3>
	{
		private UnitDirection3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static UnitDirection3 UnitDirectionX => new UnitDirection3( 1, 0, 0 );
		public static UnitDirection3 UnitDirectionY => new UnitDirection3( 0, 1, 0 );
		public static UnitDirection3 UnitDirectionZ => new UnitDirection3( 0, 0, 1 );

		public float X { get; }
		public float Y { get; }
		public float Z { get; }

		/// <summary>
		/// Scales the given vector to length one; a zero vector gives the Z direction.
		/// </summary>
		public static UnitDirection3 Normalize( float x, float y, float z )
		{
			var length = System.Math.Sqrt( x * x + y * y + z * z );
			if( length <= 0 || double.IsNaN( length ) )
				return UnitDirectionZ;
			return new UnitDirection3( (float)( x / length ), (float)( y / length ), (float)( z / length ) );
		}

		public static implicit operator Direction3( UnitDirection3 d ) => new Direction3( d.X, d.Y, d.Z );
		public static UnitDirection3 operator -( UnitDirection3 a ) => new UnitDirection3( -a.X, -a.Y, -a.Z );
		public static Direction3 operator +( UnitDirection3 a, UnitDirection3 b ) => new Direction3( a.X + b.X, a.Y + b.Y, a.Z + b.Z );
		public static Direction3 operator -( UnitDirection3 a, UnitDirection3 b ) => new Direction3( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
		public static Direction3 operator *( UnitDirection3 a, float s ) => new Direction3( a.X * s, a.Y * s, a.Z * s );
		public static Direction3 operator *( float s, UnitDirection3 a ) => a * s;
		public static bool operator ==( UnitDirection3 a, UnitDirection3 b ) => a.Equals( b );
		public static bool operator !=( UnitDirection3 a, UnitDirection3 b ) => !a.Equals( b );

		public bool Equals( UnitDirection3 other ) => X.Equals( other.X ) && Y.Equals( other.Y ) && Z.Equals( other.Z );
		public override bool Equals( object obj ) => obj is UnitDirection3 other && Equals( other );
		public override int GetHashCode() => ( X.GetHashCode() * 397 ^ Y.GetHashCode() ) * 397 ^ Z.GetHashCode();
		public override string ToString() => FormattableString.Invariant( $"({X}, {Y}, {Z})" );
	}
}
