/*
 * Specializes the generic formplot modification helper for cylindricity plots, passing the given
 * element straight to the base constructor.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    public class CylinderplotModificationHelper : FormplotBaseModificationHelper<CylindricityPlot, CylinderPoint, CylinderGeometry>
    {
        public CylinderplotModificationHelper(CylinderplotElement plot)
            : base(plot)
        {
        }
    }
}
