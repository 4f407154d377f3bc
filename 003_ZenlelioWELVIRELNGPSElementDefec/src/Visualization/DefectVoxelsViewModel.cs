/*
 * Provides the voxel-mode shape view model, pairing a voxel visualization with a voxel shape
 * builder that uses the scene's render device.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	internal class DefectVoxelsViewModel : DefectVisualizationViewModel
	{
		#region Constructors and Destructors

		public DefectVoxelsViewModel(DefectVoxelsVisualization visualization, SceneViewModel sceneViewModel)
			: base(visualization, sceneViewModel, new DefectVoxelsShapeBuilder(visualization, sceneViewModel.RenderService.RenderDevice))
		{
		}

		#endregion
	}
}
