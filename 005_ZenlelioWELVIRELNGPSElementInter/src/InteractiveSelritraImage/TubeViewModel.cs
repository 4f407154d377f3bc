/*
 * Wires tube rendering into the scene by giving the base view model a tube shape builder that
 * shares this visualization, plot data and tooltips. It is non-directional and allows a colour
 * scale.
 */
using System.Windows.Media.Media3D;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    internal class TubeViewModel : AbstractVisualizationViewModel
    {
        /// <summary>
        /// The builder uses the scene's render device and fills the same tooltip dictionary that is
        /// passed to the base.
        /// </summary>
        public TubeViewModel( TubeVisualization visualization, CadPlotDataHelper plotData, SceneViewModel sceneViewModel, MultiDictionary<Point3D, TooltipInformation> tooltips = null ) : base( visualization, plotData, sceneViewModel, new TubeShapeBuilder( visualization, plotData, sceneViewModel.RenderService.RenderDevice, tooltips ), tooltips )
        {
        }

        public override bool IsDirectionalVisualization => false;
        public override bool CanShowColorScale => true;
    }
}
