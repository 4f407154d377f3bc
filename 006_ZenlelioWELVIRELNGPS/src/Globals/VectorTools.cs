using System;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
	/// <summary>
	/// This static class provides some additional functionality to the <see cref="Vector3D"/> class.
	/// </summary>
	public static class VectorTools
	{
		#region Fields

		/// <summary>
		/// Gets a X-axis pointing vector
		/// </summary>
		public static readonly Vector3D AxisX = new Vector3D(1, 0, 0);      // X Axis

		/// <summary>
		/// Gets a Y-axis pointing vector
		/// </summary>
		public static readonly Vector3D AxisY = new Vector3D(0, 1, 0);      // Y Axis

		/// <summary>
		/// Gets a Z-axis pointing vector
		/// </summary>
		public static readonly Vector3D AxisZ = new Vector3D(0, 0, 1);      // Z Axis

		#endregion

		#region Methods

		#region AdjustAngle

		/// <summary>
		/// Maps an angle to the range from -π to π
		/// </summary>
		/// <example>
		/// An angle equivalent to -230 degrees yields the equivalent of 130 degrees.
		/// Note that angles must be given in RAD
		/// </example>
		public static double AdjustAngle(double angle)
		{
			if (Double.IsInfinity(angle) || Double.IsNaN(angle))
			{
				return 0;
			}

			// Truncated half-turn count made even, then removed; for −230° (−4.01 rad) revolutions
			// is −1, becomes −2, giving −4.01 + 2π ≈ 2.27 rad (130°).
			var revolutions = (int)(angle / Math.PI);
			revolutions += revolutions % 2;
			// Guards the cast of very large angles, which would otherwise give a meaningless
			// result.
			if (revolutions == Int32.MaxValue || revolutions == Int32.MinValue)
			{
				return 0;
			}

			return angle - revolutions * Math.PI;
		}

		#endregion

		#region FromPolar

		/// <summary>
		/// Creates a vector in sphere coordinates.
		/// </summary>
		/// <param name="r">Radius; r | r ∈ (0, ∞)</param>
		/// <param name="phi">Angle around vertical axes; φ | φ ∈ [0, 2π]</param>
		/// <param name="theta">Angle from top vertical axes to down vertical axes; θ | θ ∈ [0, π]</param>
		/// <returns>A new Vector3D with the transformed parameters.</returns>
		/// <example>
		/// The top of the sphere will be (0, 0, r). The bottom of the sphere will be (0, 0, -r).
		/// </example>
		public static Vector3D FromSphere(double r, double phi, double theta)
		{
			// Theta is measured from the positive Z axis, so theta 0 gives (0, 0, r) for any phi.
			double x = r * Math.Cos(phi) * Math.Sin(theta);
			double y = r * Math.Sin(phi) * Math.Sin(theta);
			double z = r * Math.Cos(theta);

			return new Vector3D(x, y, z);
		}

		/// <summary>
		/// Creates a vector in polar coordinates.
		/// </summary>
		/// <param name="r">Radius; r | r ∈ (0, ∞)</param>
		/// <returns>A new Vector3D with the transformed parameters.</returns>
		/// <example>
		/// The x, y coordinates will remain the same for each r, phi. 0 => (1, 0, 0) | PI/2 => (0, 1, 0) | PI => (-1, 0, 0) | 3PI/2 => (0, -1, 0)
		/// </example>
		public static Vector3D FromCylinder(double r, double phi, double h)
		{
			// H is copied to Z unchanged; only X and Y depend on the angle.
			double x = r * Math.Cos(phi);
			double y = r * Math.Sin(phi);
			double z = h;

			return new Vector3D(x, y, z);
		}

		/// <summary>
		/// Creates a vector in polar coordinates in the XY plane (height 0).
		/// </summary>
		public static Vector3D FromCylinder(double r, double phi)
		{
			return FromCylinder(r, phi, 0);
		}

		#endregion

		#region ScaleVector

		/// <summary>
		/// Scales a vector with given ratios for all axes.
		/// </summary>
		/// <param name="vec">The vector to be scaled.</param>
		/// <param name="xAxisScaling">X-axis scaling factor.</param>
		/// <param name="yAxisScaling">Y-axis scaling factor.</param>
		/// <param name="zAxisScaling">Z-axis scaling factor.</param>
		/// <returns>The newly scaled vector.</returns>
		public static Point3D ScaleVector(Point3D pt, double xAxisScaling, double yAxisScaling, double zAxisScaling)
		{
			// Scaling is about the origin; each coordinate is multiplied independently.
			return new Point3D(pt.X * xAxisScaling, pt.Y * yAxisScaling, pt.Z * zAxisScaling);
		}

		/// <summary>
		/// Scales a vector with given ratios for all axes.
		/// </summary>
		/// <param name="vec">The vector to be scaled.</param>
		/// <param name="xAxisScaling">X-axis scaling factor.</param>
		/// <param name="yAxisScaling">Y-axis scaling factor.</param>
		/// <param name="zAxisScaling">Z-axis scaling factor.</param>
		/// <returns>The newly scaled vector.</returns>
		public static Vector3D ScaleVector(Vector3D vec, double xAxisScaling, double yAxisScaling, double zAxisScaling)
		{
			return new Vector3D(vec.X * xAxisScaling, vec.Y * yAxisScaling, vec.Z * zAxisScaling);
		}

		/// <summary>
		/// Scales a vector with given ratios for all axes based on a provided center.
		/// </summary>
		/// <param name="vec">The vector to be scaled.</param>
		/// <param name="center">The center point of our scaling.</param>
		/// <param name="xAxisScaling">X-axis scaling factor.</param>
		/// <param name="yAxisScaling">Y-axis scaling factor.</param>
		/// <param name="zAxisScaling">Z-axis scaling factor.</param>
		/// <returns>The newly scaled vector.</returns>
		public static Point3D ScalePoint(Point3D pt, Point3D center, double xAxisScaling, double yAxisScaling, double zAxisScaling)
		{
			// ScaleAt scales around center, so center itself maps to itself; center (1,1,1),
			// factor 2 turns (2,1,1) into (3,1,1).
			var m = new Matrix3D();
			m.ScaleAt(new Vector3D(xAxisScaling, yAxisScaling, zAxisScaling), center);
			return m.Transform(pt);
		}

		/// <summary>
		/// Scales a vector with given ratios for all axes based on a provided center.
		/// </summary>
		/// <param name="vec">The vector to be scaled.</param>
		/// <param name="center">The center point of our scaling.</param>
		/// <param name="xAxisScaling">X-axis scaling factor.</param>
		/// <param name="yAxisScaling">Y-axis scaling factor.</param>
		/// <param name="zAxisScaling">Z-axis scaling factor.</param>
		/// <returns>The newly scaled vector.</returns>
		public static Vector3D ScaleVector(Vector3D vec, Point3D center, double xAxisScaling, double yAxisScaling, double zAxisScaling)
		{
			var m = new Matrix3D();
			m.ScaleAt(new Vector3D(xAxisScaling, yAxisScaling, zAxisScaling), center);
			// Transforming a vector ignores translation, so center has no effect on the result.
			return m.Transform(vec);
		}

		#endregion

		#endregion
	}
}
