using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Extension forms of the scaling helpers of <see cref="VectorTools"/> and <see cref="FormplotHelper"/>,
	/// as the plots call them on points and vectors.
	/// </summary>
	public static class PlotSceneExtensions
	{
		/// <summary>
		/// Scales a point per axis around a centre; axes without a factor keep their scale.
		/// </summary>
		public static Point3D ScalePoint( this Point3D point, Point3D center, double xAxisScaling = 1.0, double yAxisScaling = 1.0, double zAxisScaling = 1.0 )
		{
			return VectorTools.ScalePoint( point, center, xAxisScaling, yAxisScaling, zAxisScaling );
		}

		/// <summary>
		/// The point that a vector from the origin points to.
		/// </summary>
		public static Point3D ToPoint3D( this Vector3D vector )
		{
			return new Point3D( vector.X, vector.Y, vector.Z );
		}

		/// <summary>
		/// Scales a vector per axis.
		/// </summary>
		public static Vector3D ScaleVector( this Vector3D vector, double xAxisScaling = 1.0, double yAxisScaling = 1.0, double zAxisScaling = 1.0 )
		{
			return VectorTools.ScaleVector( vector, xAxisScaling, yAxisScaling, zAxisScaling );
		}

		/// <summary>
		/// Returns the position of a plot point moved by its deviation times the error scaling.
		/// </summary>
		public static Point3D PerformErrorScaling<TPoint, TGeometry>( this DirPoint<TPoint, TGeometry> point, double errorScaling )
			where TPoint : Point<TPoint, TGeometry>, new()
			where TGeometry : Geometry, new()
		{
			return FormplotHelper.PerformErrorScaling( point, errorScaling );
		}
	}
}
