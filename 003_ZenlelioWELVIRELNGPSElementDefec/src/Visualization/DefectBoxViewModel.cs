using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Holds on to the scene objects created from a snapshot.
	/// </summary>
	internal class DefectBoxViewModel : DefectVisualizationViewModel
	{
		#region construction

		/// <summary> Builds a new instance of <see cref="DefectBoxViewModel"/>. </summary>
		public DefectBoxViewModel(DefectBoxVisualization visualization, SceneViewModel sceneViewModel)
			: base(visualization, sceneViewModel, new DefectBoxShapeBuilder(visualization, sceneViewModel.RenderService.RenderDevice))
		{
		}

		#endregion
	}
}
