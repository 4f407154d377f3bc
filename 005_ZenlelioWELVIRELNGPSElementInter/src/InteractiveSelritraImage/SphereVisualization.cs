/*
 * Read-only facade that exposes the element's sphere settings (radius, color mode and color scale)
 * to the sphere builder and view model.
 */
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    internal class SphereVisualization : AbstractVisualizationFacade
    {
        /// <summary>
        /// These property names are handed to the base facade together with the element. Radius is
        /// cast to float for the mesh code.
        /// </summary>
        private static readonly string[] RelevantProperties = { nameof( Radius ), nameof( ColorMode ), nameof(ColorScale) };

        public SphereVisualization( InteractiveSelritraImageElement element ) : base( element, RelevantProperties )
        {
        }

        public float Radius => (float) Element.Radius;

        public ColorScale ColorScale => Element.ColorScale;

        public InteractiveSelritraImageColorMode ColorMode => Element.ColorMode;
    }
}
