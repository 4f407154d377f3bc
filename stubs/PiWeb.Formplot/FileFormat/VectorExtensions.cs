// Stand-in for the outside extension methods that turn form plot vectors into WPF 3D points and vectors.
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat
{
	public static class VectorExtensions
	{
		public static Point3D ToPoint3D( this Vector vector ) => vector == null ? new Point3D() : new Point3D( vector.X, vector.Y, vector.Z );

		public static Vector3D ToVector3D( this Vector vector ) => vector == null ? new Vector3D() : new Vector3D( vector.X, vector.Y, vector.Z );
	}
}
