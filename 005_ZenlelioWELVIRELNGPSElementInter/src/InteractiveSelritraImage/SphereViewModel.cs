/*
 * Wires sphere rendering into the scene: the view model hands its base class a sphere shape
 * builder that shares this visualization, plot data and tooltip dictionary. It reports itself as
 * non-directional and able to show a color scale.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Color = System.Windows.Media.Color;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    internal class SphereViewModel : AbstractVisualizationViewModel
    {
        /// <summary>
        /// The shape builder gets the render device from the scene's render service. The same
        /// tooltip dictionary goes to both the builder and the base, so tooltips added while
        /// building are the ones the base sees.
        /// </summary>
        public SphereViewModel( SphereVisualization visualization, CadPlotDataHelper plotData, SceneViewModel sceneViewModel, MultiDictionary<Point3D, TooltipInformation> tooltips = null ) : base( visualization, plotData, sceneViewModel, new SphereShapeBuilder( visualization, plotData, sceneViewModel.RenderService.RenderDevice, tooltips ), tooltips )
        {
        }

        public override bool IsDirectionalVisualization => false;
        public override bool CanShowColorScale => true;
    }
}
