/*
 * Offsets formplot points along their direction vector to exaggerate deviations for display.
 */
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    public static class FormplotHelper
    {
        public static Point3D PerformErrorScaling<TPoint, TGeometry>(DirPoint<TPoint, TGeometry> pt, double errorScaling)
            where TPoint : Point<TPoint, TGeometry>, new()
            where TGeometry : Geometry, new()
            => PerformErrorScaling(pt.Position, pt.Direction, errorScaling);

        /// <summary>
        /// Adds the direction scaled by the factor to the position. For example, position (1,2,0),
        /// direction (0,0,1) and factor 10 give (1,2,10); a factor of 0 returns the position
        /// unchanged.
        /// </summary>
        public static Point3D PerformErrorScaling(Point3D position, Vector3D direction, double errorScaling)
            => position + errorScaling * direction;
    }
}
