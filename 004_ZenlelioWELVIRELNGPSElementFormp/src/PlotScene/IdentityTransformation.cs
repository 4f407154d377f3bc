/*
 * Supplies the identity matrix as a transformation, so points pass through unchanged.
 */
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene
{
	public class IdentityTransformation : ITransformation
	{
		public Matrix3D GetTransformationMatrix()
		{
			return Matrix3D.Identity;
		}
	}
}
