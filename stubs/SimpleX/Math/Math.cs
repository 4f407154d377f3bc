// Stand-in for the outside static class Zenlelio.DortaRa.SimpleX.Math: the vector and transform functions the callers use.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public static class Math
	{
		public const float Epsilon = 1e-6f;

		public static float Dot( Direction3 a, Direction3 b ) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

		public static float Dot( Vector3 a, Vector3 b ) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

		public static Direction3 Cross( Direction3 a, Direction3 b ) => new Direction3( a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X );

		public static UnitDirection3 Normalize( Direction3 d ) => UnitDirection3.Normalize( d.X, d.Y, d.Z );

		public static bool Equal( float a, float b ) => System.Math.Abs( a - b ) <= Epsilon * System.Math.Max( 1f, System.Math.Max( System.Math.Abs( a ), System.Math.Abs( b ) ) );

		public static double Max( double a, double b, double c ) => System.Math.Max( a, System.Math.Max( b, c ) );

		public static Translation3 Translation( float x, float y, float z ) => new Translation3( x, y, z );

		/// <summary>
		/// The rotation that turns the direction from onto the direction to (about their common normal).
		/// </summary>
		public static Transform3 Rotation( UnitDirection3 from, UnitDirection3 to )
		{
			var axis = Cross( from, to );
			var cos = Dot( from, to );
			var sin = axis.Length;
			if( sin < Epsilon )
			{
				if( cos > 0 )
					return Transform3.Identity;
				// Opposite directions: half a turn about any axis normal to from.
				var helper = System.Math.Abs( from.X ) < 0.9f ? UnitDirection3.UnitDirectionX : UnitDirection3.UnitDirectionY;
				return AxisAngle( Normalize( Cross( from, helper ) ), -1f, 0f );
			}

			return AxisAngle( Normalize( axis ), cos, sin );
		}

		private static Transform3 AxisAngle( UnitDirection3 n, float cos, float sin )
		{
			var t = 1 - cos;
			return Transform3.FromRows(
				t * n.X * n.X + cos, t * n.X * n.Y - sin * n.Z, t * n.X * n.Z + sin * n.Y, 0,
				t * n.X * n.Y + sin * n.Z, t * n.Y * n.Y + cos, t * n.Y * n.Z - sin * n.X, 0,
				t * n.X * n.Z - sin * n.Y, t * n.Y * n.Z + sin * n.X, t * n.Z * n.Z + cos, 0 );
		}

		/// <summary>
		/// The affine transform x -> matrix * x + offset.
		/// </summary>
		public static Transform3 Affine( Matrix3 matrix, Vector3 offset )
		{
			return Transform3.FromRows(
				matrix[0, 0], matrix[0, 1], matrix[0, 2], offset.X,
				matrix[1, 0], matrix[1, 1], matrix[1, 2], offset.Y,
				matrix[2, 0], matrix[2, 1], matrix[2, 2], offset.Z );
		}

		/// <summary>
		/// The transform that first rotates by the orientation and then moves to the position.
		/// </summary>
		public static Transform3 AffineTransform( Orientation3 orientation, Position3 position )
		{
			return new Translation3( position.X, position.Y, position.Z ) * (Transform3)orientation;
		}

		/// <summary>
		/// The matrix elements as [row, column]; the translation is in column 3.
		/// </summary>
		public static float[,] ToArray( Transform3 transform )
		{
			var result = new float[4, 4];
			for( var i = 0; i < 4; i++ )
				for( var j = 0; j < 4; j++ )
					result[i, j] = transform[i, j];
			return result;
		}
	}
}
