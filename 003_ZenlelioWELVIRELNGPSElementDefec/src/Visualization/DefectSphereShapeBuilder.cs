/*
 * Draws each colored defect as an instance of one shared sphere mesh, centered on the defect's box
 * and placed in the plot's frame. Build creates the sphere prototype with a fixed radius and then
 * fills an instancing group, adding one transform and one color per defect. The steps mirror the
 * box builder: clear the tooltips, group by plot, skip uncolored defects, and add a tooltip for
 * each sphere. Dispose releases the prototype.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Math = Zenlelio.DortaRa.SimpleX.Math;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Constructs geometric <see cref="Mesh"/>es representing the defects inside the 
	/// defect element. 
	/// </summary>
	internal class DefectSphereShapeBuilder : DefectShapeBuilder
	{
		#region internals

		/// <summary>
		/// Passed as both subdivision counts to CreateSphere.
		/// </summary>
		private const uint Facet = 30;
		private readonly RenderDevice _RenderDevice;
		private InstancingShapePrototype _SphereDefectPrototype;

		#endregion
		#region construction + destruction

		/// <summary>
		/// Initializes the shape builder.
		/// </summary>
		public DefectSphereShapeBuilder(DefectSphereVisualization visualization, RenderDevice renderDevice)
			: base(visualization)
		{
			_RenderDevice = renderDevice ?? throw new ArgumentNullException(nameof(renderDevice));
		}

		#endregion
		#region shapes construction

		private SceneGroup BuildSphereShapes(InstancingShapePrototype prototype)
		{
			Visualization.Element.Tooltips.Clear();
			if (Visualization.Element.Defects.Count == 0)
				return null;

			IInstancingShapeGroupBuilder sphereGroupBuilder = InstancingShapeGroup.Create(prototype);
			bool defectCreated = false;
			
			foreach (IGrouping<DefectPlot, DefectItem> defectPlots in Visualization.Element.Defects.GroupBy(d => d.Plot))
			{
				Transform3 plotTransform = GetTransform(defectPlots.Key);

				foreach (DefectItem defect in defectPlots)
				{
					Color? defectColor = GetColor(defect);
					if (!defectColor.HasValue)
						continue;

					// Centers the sphere on the defect box as position plus half the size. For
					// example, position (0,0,0) with size (4,2,0) gives the center (2,1,0).
					Translation3 defectTranslation = Math.Translation((float)(defect.Defect.Position.X + 0.5 * defect.Defect.Size.X), (float)(defect.Defect.Position.Y + 0.5 * defect.Defect.Size.Y), (float)(defect.Defect.Position.Z + 0.5 * defect.Defect.Size.Z));

					// The plot transform is combined with the per-defect translation. AddTooltip
					// maps the same center through the same plot transform, so the tooltip lands
					// on the sphere.
					var transformer = new StandardTransformer(plotTransform * defectTranslation);
					sphereGroupBuilder.AddShape(new Appearance(defectColor.Value.ConvertToColor3(), 255), transformer);

					defectCreated = true;

					AddTooltip(defect, plotTransform);
				}
			}
			return defectCreated ? sphereGroupBuilder.ToShapeGroup() : null;
		}

		private InstancingShapePrototype BuildShapePrototype(float radius)
		{
			MeshResource sphereMetagrid = GeometryResourceBuilder.CreateSphere(radius, Facet, Facet);
			return InstancingShapePrototype.Create<MeshResource>(_RenderDevice, true).Add(sphereMetagrid).ToPrototype();
		}

		/// <summary>
		/// Uses the null-conditional because Build may never have run, leaving no prototype to
		/// release.
		/// </summary>
		public override void Dispose()
		{
			_SphereDefectPrototype?.Dispose();
		}

		public override SceneGroup Build()
		{
			// Every sphere uses radius 5, whatever the defect's size.
			_SphereDefectPrototype = BuildShapePrototype(5f);
			return BuildSphereShapes(_SphereDefectPrototype);
		}

		#endregion
	}
}
