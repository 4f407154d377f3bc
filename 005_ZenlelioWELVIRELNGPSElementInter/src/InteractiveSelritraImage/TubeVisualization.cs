/*
 * Read-only facade over the element's tube settings. The radius is used (at least 0.1) by the
 * builder, the tension and smoothing control Bezier smoothing, and the colour mode and colour
 * scale pick the colours.
 */
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    internal class TubeVisualization : AbstractVisualizationFacade
    {
        /// <summary>
        /// These names are handed to the base facade together with the element, covering every
        /// setting the tube exposes.
        /// </summary>
        private static readonly string[] RelevantProperties =
        {
            nameof(Radius),
            nameof(ShowLabels),
            nameof(Smoothen),
            nameof(Tension),
            nameof(ColorScale),
            nameof(ColorMode)
        };

        public TubeVisualization( InteractiveSelritraImageElement element ) : base( element, RelevantProperties )
        {
        }

        public ColorScale ColorScale => Element.ColorScale;

        public InteractiveSelritraImageColorMode ColorMode => Element.ColorMode;

        public double Radius => Element.Radius;

        public double Tension => Element.Tension;

        public bool Smoothen => Element.Smoothen;

        public bool ShowLabels => Element.ShowLabels;
    }
}
