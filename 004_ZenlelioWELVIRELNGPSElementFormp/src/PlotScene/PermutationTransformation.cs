/*
 * Wraps an axis permutation as a transformation. The matrix is computed once from the Permutation
 * at construction and is returned on every call. The three-index constructor builds the
 * Permutation from one CoordIdx per axis.
 */
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using CoordIdx = Zenlelio.WELVIREL.Globals.CoordIdx;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene
{
	public class PermutationTransformation : ITransformation
	{
		private readonly Permutation _Permutation;
		private readonly Matrix3D _TransMatrix;

		public PermutationTransformation(Permutation permutation)
		{
			_Permutation = permutation;
			_TransMatrix = _Permutation.ToMatrix();
		}

		public PermutationTransformation(CoordIdx xPerm, CoordIdx yPerm, CoordIdx zPerm)
			: this(new Permutation(xPerm, yPerm, zPerm))
		{
		}

		public Matrix3D GetTransformationMatrix()
		{
			return _TransMatrix;
		}
	}
}
