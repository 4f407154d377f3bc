// Stand-in for the outside structs Zenlelio.DortaRa.SimpleX.Transform3, Translation3 and Orientation3:
// an affine 4x4 transform (column vectors, translation in the last column), a pure translation and a rotation.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public struct Transform3
	{
		private readonly float[] _M;

		internal Transform3( float[] m )
		{
			_M = m;
		}

		public static Transform3 Identity => new Transform3( null );

		/// <summary>
		/// The element in the given row and column (0..3); the default value is the identity.
		/// </summary>
		public float this[ int row, int column ] => _M == null ? ( row == column ? 1f : 0f ) : _M[row * 4 + column];

		internal static Transform3 FromRows( float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24, float m31, float m32, float m33, float m34 )
		{
			return new Transform3( new[] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, 0f, 0f, 0f, 1f } );
		}

		public static Transform3 operator *( Transform3 a, Transform3 b )
		{
			var r = new float[16];
			for( var i = 0; i < 4; i++ )
				for( var j = 0; j < 4; j++ )
				{
					float s = 0;
					for( var k = 0; k < 4; k++ )
						s += a[i, k] * b[k, j];
					r[i * 4 + j] = s;
				}
			return new Transform3( r );
		}

		public static Position3 operator *( Transform3 t, Position3 p )
		{
			var x = t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3];
			var y = t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3];
			var z = t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3];
			var w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
			if( w != 0 && w != 1 )
				return new Position3( x / w, y / w, z / w );
			return new Position3( x, y, z );
		}

		public static Direction3 operator *( Transform3 t, Direction3 d )
		{
			return new Direction3(
				t[0, 0] * d.X + t[0, 1] * d.Y + t[0, 2] * d.Z,
				t[1, 0] * d.X + t[1, 1] * d.Y + t[1, 2] * d.Z,
				t[2, 0] * d.X + t[2, 1] * d.Y + t[2, 2] * d.Z );
		}
	}

	public struct Translation3
	{
		public Translation3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float X { get; }
		public float Y { get; }
		public float Z { get; }

		public static implicit operator Transform3( Translation3 t ) => Transform3.FromRows( 1, 0, 0, t.X, 0, 1, 0, t.Y, 0, 0, 1, t.Z );
	}

	/// <summary>
	/// A rotation, kept as the three axes of the rotated frame.
	/// </summary>
	public struct Orientation3
	{
		private readonly bool _Set;

		private Orientation3( UnitDirection3 axisX, UnitDirection3 axisY, UnitDirection3 axisZ )
		{
			_Set = true;
			_AxisX = axisX;
			_AxisY = axisY;
			_AxisZ = axisZ;
		}

		private readonly UnitDirection3 _AxisX;
		private readonly UnitDirection3 _AxisY;
		private readonly UnitDirection3 _AxisZ;

		public static Orientation3 Identity => new Orientation3( UnitDirection3.UnitDirectionX, UnitDirection3.UnitDirectionY, UnitDirection3.UnitDirectionZ );

		public UnitDirection3 AxisX => _Set ? _AxisX : UnitDirection3.UnitDirectionX;
		public UnitDirection3 AxisY => _Set ? _AxisY : UnitDirection3.UnitDirectionY;
		public UnitDirection3 AxisZ => _Set ? _AxisZ : UnitDirection3.UnitDirectionZ;

		/// <summary>
		/// The orientation whose Z axis is the given normal; X and Y complete a right-handed frame.
		/// </summary>
		public static Orientation3 FromNormal( UnitDirection3 normal )
		{
			// Any helper axis that is not parallel to the normal gives a valid frame.
			var helper = System.Math.Abs( normal.X ) < 0.9f ? UnitDirection3.UnitDirectionX : UnitDirection3.UnitDirectionY;
			var y = Math.Normalize( Math.Cross( normal, helper ) );
			var x = Math.Normalize( Math.Cross( y, normal ) );
			return new Orientation3( x, y, normal );
		}

		public static implicit operator Transform3( Orientation3 o ) => Transform3.FromRows(
			o.AxisX.X, o.AxisY.X, o.AxisZ.X, 0,
			o.AxisX.Y, o.AxisY.Y, o.AxisZ.Y, 0,
			o.AxisX.Z, o.AxisY.Z, o.AxisZ.Z, 0 );
	}
}
