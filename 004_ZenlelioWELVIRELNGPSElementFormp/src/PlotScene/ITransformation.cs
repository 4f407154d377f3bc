namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.PlotScene
{
	/// <summary>
	/// Describes a transformation matrix.
	/// </summary>
	public interface ITransformation
	{
		/// <summary>
		/// Gets the transformation matrix.
		/// </summary>
		/// <returns>
		/// Returns the transformation matrix.
		/// </returns>
		System.Windows.Media.Media3D.Matrix3D GetTransformationMatrix();
	}
}
