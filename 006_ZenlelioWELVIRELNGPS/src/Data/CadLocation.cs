/*
 * Pairs a PiWeb path with a 3D point; both are set once at construction, and 2D points are placed
 * on the z = 0 plane.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Data
{
	public class CadLocation
	{
		public CadLocation(PathInformation path, Point3D location)
		{
			Path = path;
			Location = location;
		}

		/// <summary>
		/// For example, (4, 7) becomes (4, 7, 0).
		/// </summary>
		public CadLocation(PathInformation path, Point location) :
			this(path, new Point3D(location.X, location.Y, 0))
		{ }

		public Point3D Location { get; }
		public PathInformation Path { get; }
	}
}
