// Stand-in for the outside static class Zenlelio.DortaRa.SimpleX.Extensions.SimpleXTools: conversions between WPF types
// and SimpleX types (also usable as extension methods).
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
	public static class SimpleXTools
	{
		public static Position3 Convert( this Point3D point ) => new Position3( (float)point.X, (float)point.Y, (float)point.Z );

		public static Point3D Convert( this Position3 position ) => new Point3D( position.X, position.Y, position.Z );

		public static Direction3 Convert( this Vector3D vector ) => new Direction3( (float)vector.X, (float)vector.Y, (float)vector.Z );

		public static Vector3D Convert( this Direction3 direction ) => new Vector3D( direction.X, direction.Y, direction.Z );

		public static Color4 Convert( this Color color ) => Color4.FromRgba( color.R, color.G, color.B, color.A );

		public static Color Convert( this Color4 color ) => Color.FromArgb( color.A, color.R, color.G, color.B );

		public static Color3 ConvertToColor3( this Color color ) => Color3.FromRgb( color.R, color.G, color.B );

		/// <summary>
		/// The size of the view port in pixels.
		/// </summary>
		public static Size Size( this ViewPort viewPort ) => new Size( viewPort.Width, viewPort.Height );
	}
}
