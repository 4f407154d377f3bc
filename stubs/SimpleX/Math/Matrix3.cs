// Stand-in for the outside struct Zenlelio.DortaRa.SimpleX.Matrix3: a 3x3 matrix, given row by row.
using System;

namespace Zenlelio.DortaRa.SimpleX
{
	public struct Matrix3
	{
		private readonly float[] _M;

		public Matrix3( float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33 )
		{
			_M = new[] { m11, m12, m13, m21, m22, m23, m31, m32, m33 };
		}

		/// <summary>
		/// The element in the given row and column, both zero based.
		/// </summary>
		public float this[ int row, int column ] => _M == null ? ( row == column ? 1f : 0f ) : _M[row * 3 + column];

		public float Determinant =>
			this[0, 0] * ( this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1] )
			- this[0, 1] * ( this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0] )
			+ this[0, 2] * ( this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0] );

		/// <summary>
		/// The inverse matrix (adjugate over determinant); a singular matrix throws.
		/// </summary>
		public static Matrix3 Invert( Matrix3 m )
		{
			var det = m.Determinant;
			if( det == 0 || float.IsNaN( det ) )
				throw new InvalidOperationException( "The matrix is singular and cannot be inverted." );

			var f = 1f / det;
			return new Matrix3(
				( m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1] ) * f,
				( m[0, 2] * m[2, 1] - m[0, 1] * m[2, 2] ) * f,
				( m[0, 1] * m[1, 2] - m[0, 2] * m[1, 1] ) * f,
				( m[1, 2] * m[2, 0] - m[1, 0] * m[2, 2] ) * f,
				( m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0] ) * f,
				( m[0, 2] * m[1, 0] - m[0, 0] * m[1, 2] ) * f,
				( m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0] ) * f,
				( m[0, 1] * m[2, 0] - m[0, 0] * m[2, 1] ) * f,
				( m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0] ) * f );
		}
	}
}
