using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Math = Zenlelio.DortaRa.SimpleX.Math;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Builds the scene objects of a defect visualization. 
	/// </summary>
	internal abstract class DefectShapeBuilder : IDisposable
	{
		#region construction + destruction

		protected DefectShapeBuilder(DefectVisualization visualization)
		{
			Visualization = visualization;
		}

		#endregion
		#region public interface

		public DefectVisualization Visualization { get; }

		/// <summary>
		/// Uses the color provider of the defect element to identify the color of the defect.
		/// </summary>
		protected Color? GetColor(DefectItem defect)
		{
			return this.Visualization.Element.DefectColorProvider.GetColor(defect, this.Visualization.Element);
		}

		/// <summary>
		/// Identify transformations according to the alignment of the defect plot.
		/// </summary>
		protected Transform3 GetTransform(DefectPlot plot)
		{
			// The plot's nominal coordinate system places all of its defects; its three axes
			// become the matrix columns.
			var nominalPlotSystem = plot.Nominal.CoordinateSystem;
			var plotOrigin = new Vector3((float)nominalPlotSystem.Origin.X, (float)nominalPlotSystem.Origin.Y, (float)nominalPlotSystem.Origin.Z);
			var plotAxisX = new Vector3((float)nominalPlotSystem.Axis1.X, (float)nominalPlotSystem.Axis1.Y, (float)nominalPlotSystem.Axis1.Z);
			var plotAxisY = new Vector3((float)nominalPlotSystem.Axis2.X, (float)nominalPlotSystem.Axis2.Y, (float)nominalPlotSystem.Axis2.Z);
			var plotAxisZ = new Vector3((float)nominalPlotSystem.Axis3.X, (float)nominalPlotSystem.Axis3.Y, (float)nominalPlotSystem.Axis3.Z);

			var plotMatrix = new Matrix3(plotAxisX.X, plotAxisY.X, plotAxisZ.X
				, plotAxisX.Y, plotAxisY.Y, plotAxisZ.Y
				, plotAxisX.Z, plotAxisY.Z, plotAxisZ.Z);

			// The axis matrix is inverted before being combined with the origin as translation.
			// The result maps plot coordinates into the scene and is shared by the geometry and
			// tooltip of every defect in the plot.
			return Math.Affine(Matrix3.Invert(plotMatrix), plotOrigin);
		}

		/// <summary>
		/// Computes a tooltip attached to the defect which summarizes the defect's data.
		/// </summary>
		protected void AddTooltip(DefectItem defect, Transform3 plotTransform)
		{
			// The tooltip sits at the defect centre, Position + Size/2; for position (1,2,3) and
			// size (4,2,0) it is (3,3,3) before the plot transform.
			var tooltipPosition = new Position3((float)(defect.Defect.Position.X + 0.5 * defect.Defect.Size.X),
				(float)(defect.Defect.Position.Y + 0.5 * defect.Defect.Size.Y),
				(float)(defect.Defect.Position.Z + 0.5 * defect.Defect.Size.Z));

			Position3 transformedTooltipPosition = plotTransform * tooltipPosition;

			// The tooltip is stored as a WPF Point3D together with its defect, in scene
			// coordinates.
			Visualization.Element.Tooltips.Add((new System.Windows.Media.Media3D.Point3D(transformedTooltipPosition.X, transformedTooltipPosition.Y, transformedTooltipPosition.Z), defect));
		}

		public abstract SceneGroup Build();

		public virtual void Dispose()
		{
		}

		#endregion
	}
}
