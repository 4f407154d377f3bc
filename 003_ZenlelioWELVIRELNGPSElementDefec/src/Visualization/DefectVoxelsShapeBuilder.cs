using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Visualization
{
	/// <summary>
	/// Constructs one mesh per defect from the cubes of all its voxels. Defects without voxels are
	/// left out.
	/// </summary>
	internal class DefectVoxelsShapeBuilder : DefectShapeBuilder
	{
		/// <summary>
		/// The corners of the unit cube, four per face, and the two triangles of each face.
		/// </summary>
		private static readonly float[,] CubeCorners =
		{
			{ 0, 0, 0 }, { 0, 1, 0 }, { 1, 1, 0 }, { 1, 0, 0 },
			{ 0, 0, 0 }, { 1, 0, 0 }, { 1, 0, 1 }, { 0, 0, 1 },
			{ 1, 0, 0 }, { 1, 1, 0 }, { 1, 1, 1 }, { 1, 0, 1 },
			{ 1, 1, 0 }, { 0, 1, 0 }, { 0, 1, 1 }, { 1, 1, 1 },
			{ 0, 1, 0 }, { 0, 0, 0 }, { 0, 0, 1 }, { 0, 1, 1 },
			{ 0, 0, 1 }, { 1, 0, 1 }, { 1, 1, 1 }, { 0, 1, 1 }
		};

		private static readonly int[] FaceIndices = { 0, 1, 2, 0, 2, 3 };

		private readonly RenderDevice _RenderDevice;

		public DefectVoxelsShapeBuilder(DefectVoxelsVisualization visualization, RenderDevice renderDevice)
			: base(visualization)
		{
			_RenderDevice = renderDevice ?? throw new ArgumentNullException(nameof(renderDevice));
		}

		/// <summary>
		/// Like the box builder, tooltips are cleared first and a build without any drawn defect
		/// returns null.
		/// </summary>
		public override SceneGroup Build()
		{
			Visualization.Element.Tooltips.Clear();
			if (Visualization.Element.Defects.Count == 0)
				return null;

			IStaticShapeGroupBuilder<MeshResource> voxelGroupBuilder = StaticShapeGroup.Create<MeshResource>(_RenderDevice, true);
			bool defectCreated = false;

			foreach (IGrouping<DefectPlot, DefectItem> defectPlots in Visualization.Element.Defects.GroupBy(d => d.Plot))
			{
				Transform3 plotTransform = GetTransform(defectPlots.Key);

				foreach (DefectItem defect in defectPlots)
				{
					Color? defectColor = GetColor(defect);
					if (!defectColor.HasValue || defect.Defect.Voxels == null || defect.Defect.Voxels.Length == 0)
						continue;

					voxelGroupBuilder.PushTransform(plotTransform);
					voxelGroupBuilder.NewShape(new Appearance(defectColor.Value.ConvertToColor3(), 255));
					voxelGroupBuilder.Add(CreateVoxelMesh(defect.Defect.Voxels));
					voxelGroupBuilder.PopTransform();

					defectCreated = true;

					AddTooltip(defect, plotTransform);
				}
			}

			return defectCreated ? voxelGroupBuilder.ToShapeGroup() : null;
		}

		/// <summary>
		/// Each voxel spans Position to Position + Size, in plot coordinates.
		/// </summary>
		private static MeshResource CreateVoxelMesh(IReadOnlyCollection<Voxel> voxels)
		{
			var vertices = new List<Position3>(voxels.Count * 24);
			var indices = new List<int>(voxels.Count * 36);

			foreach (Voxel voxel in voxels)
			{
				int baseIndex = vertices.Count;
				for (int corner = 0; corner < CubeCorners.GetLength(0); corner++)
				{
					vertices.Add(new Position3((float)(voxel.Position.X + CubeCorners[corner, 0] * voxel.Size.X),
											   (float)(voxel.Position.Y + CubeCorners[corner, 1] * voxel.Size.Y),
											   (float)(voxel.Position.Z + CubeCorners[corner, 2] * voxel.Size.Z)));
				}

				for (int face = 0; face < 6; face++)
				{
					indices.AddRange(FaceIndices.Select(index => baseIndex + face * 4 + index));
				}
			}

			return GeometryResourceBuilder.CreateMesh(vertices.ToArray(), indices.ToArray());
		}
	}
}
