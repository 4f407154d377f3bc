/*
 * Builds a scene branch that draws a list of CAD points as instanced spheres, with a cylinder
 * marker at each point that has a direction. The constructor creates one sphere prototype and one
 * cylinder prototype on the render device. Each assignment to Points clears the branch and
 * rebuilds its children from those two prototypes. Sphere appearances are cached per color and
 * reset on every rebuild. Dispose releases both prototypes and the branch and sets them to null,
 * so Points must be set before disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Math = Zenlelio.DortaRa.SimpleX.Math;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
    /// <summary>
    /// Provides a scene that represents a cad points.
    /// </summary>
    public class CadPointVisualizer : IDisposable
    {
        #region fields

        /// <summary>
        /// One shared appearance per point color, so all spheres of the same color reuse one
        /// object; emptied at the start of each rebuild.
        /// </summary>
        readonly Dictionary<Color, Appearance> _Appearances = new Dictionary<Color, Appearance>();
        IReadOnlyList<CadPoint> _Points;
        InstancingShapePrototype _SpherePrototype;
        InstancingShapePrototype _CylinderPrototype;

        #endregion

        public CadPointVisualizer(RenderDevice renderDevice)
        {
            SceneBranch = new SceneBranch(false);

            var sphereGeo = GeometryResourceBuilder.CreateSphere(2, 20, 20);
            var cylinderGeo = GeometryResourceBuilder.CreateCone(.35f, .35f, 13, 2, 8);

            // Geometry is prepared once here, so each rebuild creates only new instance groups,
            // not new meshes.
            var sphereProt = InstancingShapePrototype.Create<MeshResource>(renderDevice, true);
            var cylinderProt = InstancingShapePrototype.Create<MeshResource>(renderDevice, true);

            sphereProt.Add(sphereGeo);
            cylinderProt.Add(cylinderGeo);

            _SpherePrototype = sphereProt.ToPrototype();
            _CylinderPrototype = cylinderProt.ToPrototype();
        }

        #region properties

        /// <summary>
        /// Gets the scene branch of this vizualizer.
        /// </summary>
        public SceneBranch SceneBranch { get; private set; }

        /// <summary>
        /// Gets or sets the points to draw.
        /// </summary>
        public IReadOnlyList<CadPoint> Points
        {
            get => _Points;
            // Every assignment triggers a full rebuild, even if the same list is assigned again.
            set
            {
                _Points = value;
                BuildPointShapes(value);
            }
        }

        #endregion

        /// <summary>
        /// Replaces the branch contents with up to two shape groups: spheres for points and, if
        /// needed, cylinders for directions.
        /// </summary>
        void BuildPointShapes(IReadOnlyCollection<CadPoint> points)
        {
            _Appearances.Clear();
            SceneBranch.ClearChildren();

            // Clearing happens first, so a null or empty list leaves the branch with no children.
            if (points is null || points.Count <= 0) return;

            var instancingShapeGroupPoint = InstancingShapeGroup.Create(_SpherePrototype);
            var instancingShapeGroupNormal = InstancingShapeGroup.Create(_CylinderPrototype);

            var normalsthere = false;
            // All direction markers share this one dark appearance, whatever the point's color.
            var normalAppearance = new Appearance(Color3.FromRgb(5, 5, 5), 255);
            var drawnPositions = new List<System.Windows.Media.Media3D.Point3D>();

            foreach (var point in points)
            {
                var position = point.Position.Convert();
                var orientation = point.Direction.HasValue ? Orientation3.FromNormal(Math.Normalize(point.Direction.Value.Convert())) : Orientation3.Identity;
                var color = point.Color;

                // Exact position match: two points at the same position get one sphere, colored by
                // the first of them.
                if (!drawnPositions.Contains(point.Position))
                {
                    if (!_Appearances.TryGetValue(color, out var appearance))
                    {
                        _Appearances[color] = appearance = new Appearance(color.ConvertToColor3(), 255);
                    }

                    var pointTransformer = new DynamicScreenSizeTransformer(position, orientation, 1.5f, 10.0f);

                    instancingShapeGroupPoint.AddShape(appearance, pointTransformer);
                    drawnPositions.Add(point.Position);
                }

                // add normal
                if (point.Direction != null)
                {
                    // The direction marker is added for every point that has a direction,
                    // including duplicates whose sphere was skipped.
                    var directionTransformer = new DynamicScreenSizeTransformer(position, Orientation3.FromNormal(Math.Normalize(point.Direction.Value.Convert())), 1.5f, 10.0f);

                    instancingShapeGroupNormal.AddShape(normalAppearance, directionTransformer);
                    normalsthere = true;
                }
            }

            SceneBranch.AddChild(instancingShapeGroupPoint.ToShapeGroup());
            // The cylinder group is attached only if at least one point had a direction.
            if (normalsthere) SceneBranch.AddChild(instancingShapeGroupNormal.ToShapeGroup());
        }

        #region IDisposable Support

        /// <summary>
        /// Nulling the fields after disposal makes a second Dispose call skip them through the null
        /// checks.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _SpherePrototype?.Dispose();
                _CylinderPrototype?.Dispose();
                SceneBranch?.Dispose();

                _SpherePrototype = null;
                _CylinderPrototype = null;
                SceneBranch = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
