// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Controls.CadPoint: a point that a CAD view marks, with
// its optional direction, its color and the object it stands for.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class CadPoint
	{
		public CadPoint(Color color, Point3D vertex, Vector3D? normal = null, string category = null, object tag = null)
		{
			Color = color;
			Position = vertex;
			Direction = normal;
			Category = category;
			Tag = tag;
		}

		public Color Color { get; }

		public Point3D Position { get; }

		/// <summary>The direction of the point (e.g. the normal of the surface), if it has one.</summary>
		public Vector3D? Direction { get; }

		/// <summary>The category name of the point (the legend groups points by it).</summary>
		public string Category { get; }

		/// <summary>The object the point stands for.</summary>
		public object Tag { get; }
	}
}
