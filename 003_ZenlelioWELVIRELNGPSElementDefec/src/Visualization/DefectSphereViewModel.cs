using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Holds on to the scene objects created from a snapshot.
	/// </summary>
	internal class DefectSphereViewModel : DefectVisualizationViewModel
	{
		#region construction

		/// <summary> Builds a new instance of <see cref="DefectSphereViewModel"/>. </summary>
		public DefectSphereViewModel(DefectSphereVisualization visualization, SceneViewModel sceneViewModel)
			: base(visualization, sceneViewModel, new DefectSphereShapeBuilder(visualization, sceneViewModel.RenderService.RenderDevice))
		{
		}

		#endregion
	}
}
