/*
 * Builds the matrices that Camera uses: orthographic projections that map a Rect onto the -1..1
 * range, and a right-handed look-at view matrix. Translation terms go in the offset row, which
 * matches WPF's row-vector order (point * matrix).
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene
{
	public static class MatrixHelper
	{
		/// <summary>
		/// Same as CreateOrthoProjectionMatrix3D, but with y and z negated: Top maps to +1, Bottom
		/// maps to -1, and m10 is -1.
		/// </summary>
		public static Matrix3D CreateOrthoProjectionMatrix3DInvYInvZ(Rect projectionRect)
		{
			double m0;
			double m5;
			double m10 = -1.0;
			double m12;
			double m13;

			// following this post http://msdn.microsoft.com/en-us/library/bb205348.aspx
			// the projection matrix is:
			// m0 0  0  m12
			// 0  m5 0  m13
			// 0  0  m10 m14
			// 0  0  0  m15

			double l = projectionRect.Left;
			double r = projectionRect.Right;
			double t = projectionRect.Top;
			double b = projectionRect.Bottom;

			m12 = -(r + l) / (r - l);
			m13 = -(t + b) / (t - b);
			m0 = 2.0 / (r - l);
			m5 = 2.0 / (t - b);

			return new Matrix3D(
				m0,
				0.0,
				0.0,
				0.0,
				0.0,
				m5,
				0.0,
				0.0,
				0.0,
				0.0,
				m10,
				0.0,
				m12,
				m13,
				0.0,
				1.0);
		}

		/// <summary>
		/// Maps Top to -1 and Bottom to +1 and keeps z. For example, Rect(-1,-1,2,2) gives l=t=-1
		/// and r=b=1, so m0=m5=1 and m12=m13=0, which is the identity. A zero width or height
		/// divides by zero.
		/// </summary>
		public static Matrix3D CreateOrthoProjectionMatrix3D(Rect projectionRect)
		{
			double m0;
			double m5;
			double m10 = 1.0;
			double m12;
			double m13;

			// following this post http://msdn.microsoft.com/en-us/library/bb205348.aspx
			// the projection matrix is:
			// m0 0  0  m12
			// 0  m5 0  m13
			// 0  0  m10 m14
			// 0  0  0  m15

			double l = projectionRect.Left;
			double r = projectionRect.Right;
			double t = projectionRect.Top;
			double b = projectionRect.Bottom;

			m12 = -(r + l) / (r - l);
			m13 = -(b + t) / (b - t);
			m0 = 2.0 / (r - l);
			m5 = 2.0 / (b - t);

			return new Matrix3D(
				m0,
				0.0,
				0.0,
				0.0,
				0.0,
				m5,
				0.0,
				0.0,
				0.0,
				0.0,
				m10,
				0.0,
				m12,
				m13,
				0.0,
				1.0);
		}

		/// <summary>
		/// Forward, right (vertical × forward) and up (forward × right) form the rotation columns,
		/// and the offset row moves position to the origin. The default Camera yields
		/// diag(1,-1,-1), so (x,y,z) becomes (x,-y,-z).
		/// </summary>
		public static Matrix3D CreateLookAtMatrixRH(Point3D position, Point3D lookAt, Vector3D verticalDirection)
		{
			Vector3D forward = lookAt - position;
			forward.Normalize();

			Vector3D right = Vector3D.CrossProduct(verticalDirection, forward);
			right.Normalize();

			Vector3D up = Vector3D.CrossProduct(forward, right);

			return new Matrix3D(
				right.X, up.X, forward.X, 0f,
				right.Y, up.Y, forward.Y, 0f,
				right.Z, up.Z, forward.Z, 0f,
				Vector3D.DotProduct(right, -new Vector3D(position.X, position.Y, position.Z)),
				Vector3D.DotProduct(up, -new Vector3D(position.X, position.Y, position.Z)),
				Vector3D.DotProduct(forward, -new Vector3D(position.X, position.Y, position.Z)),
				1.0f);
		}
	}
}
