/*
 * Defines the voxel-mode visualization of a defect CAD element and passes "DefectColorProvider" to
 * the base class as its only relevant model property.
 */
using Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	internal class DefectVoxelsVisualization : DefectVisualization
	{
		#region Fields

		private static readonly string[] RelevantProperties = new[]
		{
			"DefectColorProvider"
		};

		#endregion

		#region Constructors and Destructors

		public DefectVoxelsVisualization(DefectCadElement element) : base(element, RelevantProperties) { }
		#endregion
	}
}
