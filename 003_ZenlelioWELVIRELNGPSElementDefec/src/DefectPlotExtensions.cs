using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// The extent of the volume a defect plot was found in, taken from the plot's nominal geometry,
	/// and the bounds of its defects. Defect positions and sizes are in the same voxel units.
	/// </summary>
	public static class DefectPlotExtensions
	{
		/// <summary>
		/// The size of the volume; a plot without nominal geometry has size zero.
		/// </summary>
		public static Size3D GetSize(this DefectPlot plot)
		{
			var size = plot.Nominal?.Size;
			return size == null ? new Size3D() : new Size3D(size.X, size.Y, size.Z);
		}

		/// <summary>
		/// The edge lengths of one voxel; a plot without nominal geometry has size zero.
		/// </summary>
		public static Size3D GetVoxelSize(this DefectPlot plot)
		{
			var size = plot.Nominal?.VoxelSize;
			return size == null ? new Size3D() : new Size3D(size.X, size.Y, size.Z);
		}

		/// <summary>
		/// The bounding box of a defect, from its position (the corner with the smallest
		/// coordinates) and its size.
		/// </summary>
		public static Rect3D GetBounds(this PiWeb.Formplot.FileFormat.Defect defect)
		{
			return new Rect3D(defect.Position.X, defect.Position.Y, defect.Position.Z, defect.Size.X, defect.Size.Y, defect.Size.Z);
		}
	}
}
