namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Contains the defect sphere specific information of the visualization.
	/// </summary>
	internal class DefectSphereVisualization : DefectVisualization
	{
		/// <summary>
		/// Only a change of the colour provider triggers a rebuild of the spheres.
		/// </summary>
		private static readonly string[] RelevantProperties = {
			nameof(DefectCadElement.DefectColorProvider)
		};

		/// <summary> Builds a new instance of <see cref="DefectSphereVisualization"/>. </summary>
		/// <param name="element">The element to represent. </param>
		public DefectSphereVisualization(DefectCadElement element)
			: base(element, RelevantProperties)
		{
		}
	}
}
