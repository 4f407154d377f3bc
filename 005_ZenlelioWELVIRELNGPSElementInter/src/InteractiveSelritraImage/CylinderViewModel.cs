/*
 * Ties a cylinder visualization to the shared view-model base through a CylinderShapeBuilder built
 * from the scene's render device and the optional tooltip map. It reports that it is directional
 * and can always show a color scale.
 */
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
  internal class CylinderViewModel : AbstractVisualizationViewModel
  {
    public CylinderViewModel(CylinderVisualization visualization, CadPlotDataHelper plotData, SceneViewModel sceneViewModel, MultiDictionary<Point3D, TooltipInformation> tooltips = null)
      : base(visualization, plotData, sceneViewModel, new CylinderShapeBuilder(visualization, plotData, sceneViewModel.RenderService.RenderDevice, tooltips), tooltips)
    {
    }

    public override bool IsDirectionalVisualization
    {
      get { return true; }
    }

    public override bool CanShowColorScale
    {
      get { return true; }
    }
  }
}
