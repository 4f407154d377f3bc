/*
 * Turns each defect of the element into a colored box mesh placed in its plot's coordinate frame,
 * and records a tooltip point for every box drawn. Build hands off to BuildBoxShapes, which clears
 * the element's tooltips, groups the defects by plot, and gets one transform per plot from the
 * base class. For each defect that has a color, it pushes that transform, opens a new shape with
 * the color, adds the mesh from CreateCube, and pops the transform. The result is null when there
 * are no defects or when none of them received a color.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Constructs geometric <see cref="Mesh"/>es representing the defects inside the 
	/// defect element. 
	/// </summary>
	internal class DefectBoxShapeBuilder : DefectShapeBuilder
	{
		#region internals

		private readonly RenderDevice _RenderDevice;

		#endregion
		#region construction + destruction

		/// <summary>
		/// Initializes the shape builder.
		/// </summary>
		public DefectBoxShapeBuilder(DefectBoxVisualization visualization, RenderDevice renderDevice)
			: base(visualization)
		{
			_RenderDevice = renderDevice ?? throw new ArgumentNullException(nameof(renderDevice));
		}

		#endregion
		#region shapes construction

		private SceneGroup BuildBoxShapes()
		{
			// Tooltips are cleared before the empty check, so a rebuild that returns null still
			// leaves no stale tooltips behind.
			Visualization.Element.Tooltips.Clear();
			if (Visualization.Element.Defects.Count == 0)
				return null;

			// Every box gets its own mesh in this static group, unlike the sphere builder, which
			// reuses one shared prototype.
			IStaticShapeGroupBuilder<MeshResource> boxGroupBuilder = StaticShapeGroup.Create<MeshResource>(_RenderDevice, true);
			bool defectCreated = false;
			
			// Grouping by plot means GetTransform runs once per plot rather than once per defect.
			foreach (IGrouping<DefectPlot, DefectItem> defectPlots in Visualization.Element.Defects.GroupBy(d => d.Plot))
			{
				Transform3 plotTransform = GetTransform(defectPlots.Key);

				foreach (DefectItem defect in defectPlots)
				{
					Color? defectColor = GetColor(defect);
					// A null color from the element's color provider skips the defect entirely: it
					// gets no box and no tooltip.
					if (!defectColor.HasValue)
						continue;

					// Position is the box's minimum corner and Size its extent. For example,
					// position (1,2,3) with size (2,2,2) spans (1,2,3) to (3,4,5), and the tooltip
					// sits at the center, (2,3,4).
					var defectPosition = new Position3((float) defect.Defect.Position.X, (float) defect.Defect.Position.Y, (float) defect.Defect.Position.Z);
					var defectSize = new Vector3((float) defect.Defect.Size.X, (float) defect.Defect.Size.Y, (float) defect.Defect.Size.Z);

					MeshResource boxGeometry = CreateCube(defectPosition, defectSize);

					// The push/pop pair applies the plot transform only to this defect's geometry,
					// which is given in plot-local coordinates.
					boxGroupBuilder.PushTransform(plotTransform);
					boxGroupBuilder.NewShape(new Appearance(defectColor.Value.ConvertToColor3(), 255));
					boxGroupBuilder.Add(boxGeometry);
					boxGroupBuilder.PopTransform();

					// This flag separates the case "defects exist but none was colored", which
					// also returns null.
					defectCreated = true;

					AddTooltip(defect, plotTransform);
				}
			}
			return defectCreated ? boxGroupBuilder.ToShapeGroup() : null;
		}

		/// <summary>
		/// Builds 24 vertices, four per face, so each of the six faces has its own corners instead
		/// of sharing them with neighboring faces.
		/// </summary>
		private MeshResource CreateCube(Position3 position, Vector3 size)
		{
			float positionX = position.X;
			float positionY = position.Y;
			float positionZ = position.Z;
			float sizeX = size.X;
			float sizeY = size.Y;
			float sizeZ = size.Z;

			Position3[] vertices =
				new[]
				{
					new Position3(positionX         , positionY         , positionZ),
					new Position3(positionX + sizeX , positionY         , positionZ),
					new Position3(positionX + sizeX , positionY + sizeY , positionZ),
					new Position3(positionX         , positionY + sizeY , positionZ),

					new Position3(positionX         , positionY         , positionZ),
					new Position3(positionX + sizeX , positionY         , positionZ),
					new Position3(positionX + sizeX , positionY         , positionZ + sizeZ),
					new Position3(positionX         , positionY         , positionZ + sizeZ),

					new Position3(positionX + sizeX , positionY         , positionZ),
					new Position3(positionX + sizeX , positionY + sizeY , positionZ),
					new Position3(positionX + sizeX , positionY + sizeY , positionZ + sizeZ),
					new Position3(positionX + sizeX , positionY         , positionZ + sizeZ),

					new Position3(positionX + sizeX , positionY + sizeY , positionZ),
					new Position3(positionX         , positionY + sizeY , positionZ),
					new Position3(positionX         , positionY + sizeY , positionZ + sizeZ),
					new Position3(positionX + sizeX , positionY + sizeY , positionZ + sizeZ),

					new Position3(positionX, positionY + sizeY, positionZ),
					new Position3(positionX, positionY         , positionZ),
					new Position3(positionX, positionY         , positionZ + sizeZ),
					new Position3(positionX, positionY + sizeY , positionZ + sizeZ),

					new Position3(positionX         , positionY , positionZ + sizeZ),
					new Position3(positionX + sizeX , positionY , positionZ + sizeZ),
					new Position3(positionX + sizeX , positionY + sizeY , positionZ + sizeZ),
					new Position3(positionX         , positionY + sizeY , positionZ + sizeZ)
				};

			// Each face's four vertices a, b, c, d form the triangles (a,b,c) and (a,c,d), and the
			// base index grows by 4 from one face to the next, giving 12 triangles.
			var indices = new[]
			{
				0, 1, 2, 0, 2, 3,
				4, 5, 6, 4, 6, 7,
				8, 9, 10, 8, 10, 11,
				12, 13, 14, 12, 14, 15,
				16, 17, 18, 16, 18, 19,
				20, 21, 22, 20, 22, 23
			};

			return GeometryResourceBuilder.CreateMesh(vertices, indices);
		}

		public override SceneGroup Build()
		{
			return BuildBoxShapes();
		}

		#endregion
	}
}
