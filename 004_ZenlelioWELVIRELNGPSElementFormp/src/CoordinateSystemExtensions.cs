/*
 * Turns a formplot coordinate system into a WPF Matrix3D whose first three rows are its axes and
 * which has no translation, so (1,0,0) maps onto Axis1.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Formplots {
    using System.Windows.Media.Media3D;

    using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

    public static class CoordinateSystemExtensions {
        public static Matrix3D ToMatrix(this CoordinateSystem system) {
            return new Matrix3D(system.Axis1.X, system.Axis1.Y, system.Axis1.Z, 0, system.Axis2.X, system.Axis2.Y, system.Axis2.Z, 0, system.Axis3.X, system.Axis3.Y, system.Axis3.Z, 0, 0, 0, 0, 1);
        }
    }
}
