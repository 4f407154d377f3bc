/*
 * Ties a band visualization to the shared view-model base. It hands the base a BandShapeBuilder
 * created from the same visualization, the plot data, the scene's render device and the optional
 * tooltip map. It reports itself as directional and offers a color scale only for one fill mode.
 */
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
  internal class BandViewModel : AbstractVisualizationViewModel
  {
    /// <summary>
    /// Held as the concrete band type so CanShowColorScale can read ValueFillMode.
    /// </summary>
    private readonly BandVisualization _Visualization;

    public BandViewModel(BandVisualization visualization, CadPlotDataHelper plotData, SceneViewModel sceneViewModel, MultiDictionary<Point3D, TooltipInformation> tooltips = null)
      : base(visualization, plotData, sceneViewModel, new BandShapeBuilder(visualization, plotData, sceneViewModel.RenderService.RenderDevice, tooltips), tooltips)
    {
      _Visualization = visualization;
    }

    public override bool IsDirectionalVisualization
    {
      get { return true; }
    }

    public override bool CanShowColorScale
    {
      // Only the ToleranceUsage fill mode returns true; every other fill mode hides the color
      // scale.
      get { return _Visualization.ValueFillMode == ValueFillMode.ToleranceUsage; }
    }
  }
}
