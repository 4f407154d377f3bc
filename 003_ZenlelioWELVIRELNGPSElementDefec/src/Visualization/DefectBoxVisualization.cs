namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Contains the defect box specific information of the visualization.
	/// </summary>
	internal class DefectBoxVisualization : DefectVisualization
	{
		/// <summary>
		/// Only a change of the colour provider triggers a rebuild of the boxes; other element
		/// property changes are ignored.
		/// </summary>
		private static readonly string[] RelevantProperties = {
			nameof(DefectCadElement.DefectColorProvider)
		};

		/// <summary> Builds a new instance of <see cref="DefectBoxVisualization"/>. </summary>
		/// <param name="element">The element to represent. </param>
		public DefectBoxVisualization(DefectCadElement element)
			: base(element, RelevantProperties)
		{
		}
	}
}
