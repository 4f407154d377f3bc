// Stand-in for the outside static class Zenlelio.WELVIREL.PiWeb.Meshmodels.Reader.ReaderHelper used by CAD readers.
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.Reader
{
	public static class ReaderHelper
	{
		/// <summary>
		/// A mesh from WPF geometry; missing normals are left empty.
		/// </summary>
		public static Mesh ToMesh( int index, Point3D[] positions, Vector3D[] normals, int[] triangleIndices, string[] layer, Color? color )
		{
			return new Mesh( index, positions, normals, triangleIndices, layer, color );
		}
	}
}
