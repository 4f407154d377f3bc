/*
 * Builds the sphere form of the measurement visualization. Build creates a sphere prototype sized
 * by the visualization radius, disposing any earlier one. It then places one instanced sphere at
 * each position in PosToMaxTolUsageMap, colored by tolerance usage or status. When a tooltip store
 * is supplied, each sphere also records a tooltip keyed by its position. Dispose releases the last
 * prototype.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
    internal class SphereShapeBuilder : ShapeBuilder
    {
        /// <summary>
        /// Used for both segment counts of the sphere mesh.
        /// </summary>
        private const uint Facet = 30;
        private readonly SphereVisualization _Visualization;
        private readonly RenderDevice _RenderDevice;
        /// <summary>
        /// Optional; when null, spheres are built without recording tooltips.
        /// </summary>
        private readonly MultiDictionary<Point3D, TooltipInformation> _Tooltips;
        private InstancingShapePrototype _SphereMeasurementPrototype;

        public SphereShapeBuilder(SphereVisualization visualization, CadPlotDataHelper plotDataHelper, RenderDevice renderDevice,
            MultiDictionary<Point3D, TooltipInformation> tooltips = null)
            : base(plotDataHelper)
        {
            if (visualization == null)
            {
                throw new ArgumentNullException(nameof(visualization));
            }

            if (plotDataHelper == null)
            {
                throw new ArgumentNullException(nameof(plotDataHelper));
            }

            if (renderDevice == null)
            {
                throw new ArgumentNullException(nameof(renderDevice));
            }

            _Visualization = visualization;
            _RenderDevice = renderDevice;
            _Tooltips = tooltips;
        }

        public override Color GetColor(CadPlotDataHelper.CadPointDataItem point)
        {
            var tolUsage = point.TolUsage;
            // The color scale applies only outside traffic light mode and only when TolUsage has a
            // value. Otherwise the point's status color is used, e.g. traffic light mode with a
            // TolUsage of 0.8 still gives the status color.
            return _Visualization.ColorMode != InteractiveSelritraImageColorMode.TrafficLight && tolUsage.HasValue
                       ? _Visualization.ColorScale.GetWpfColor((float)tolUsage.Value)
                       : point.Status.GetColor();
        }

        private IEnumerable<SceneGroup> BuildSphereShapes(InstancingShapePrototype prototype)
        {
            var maxToleranceUsagePoints = this.PlotDataHelper.PosToMaxTolUsageMap;
            // A null or empty map yields an empty array, so no instanced group is created.
            if (maxToleranceUsagePoints == null || maxToleranceUsagePoints.Count == 0)
            {
                return new SceneGroup[0];
            }

            //Create shape group and add shapes
            IInstancingShapeGroupBuilder instancingShapeGroup = InstancingShapeGroup.Create(prototype);
            foreach (var kvPair in maxToleranceUsagePoints)
            {
                var gtPoint = kvPair.Key;
                var color = this.GetColor(kvPair.Value);
                // Each sphere is moved to its point position with identity orientation.
                var transformer = new StandardTransformer(gtPoint.Position.Convert(), Orientation3.Identity);
                // Alpha 255 makes every sphere fully opaque.
                instancingShapeGroup.AddShape(new Appearance(color.ConvertToColor3(), 255), transformer);
                // The tooltip is keyed by the same position as the sphere. Its entity comes from
                // Tag via "as", so it is null when Tag is not an inspection plan entity.
                _Tooltips?.Add(gtPoint.Position, new TooltipInformation(TooltipInformationValue.MaximumToleranceUsage(), gtPoint.Tag as PiWeb.InspectionPlan.IInspectionPlanEntity, kvPair.Value.DataItem));
            }

            // All spheres share one instanced group built from the single prototype.
            return new[] { instancingShapeGroup.ToShapeGroup() };
        }

        private InstancingShapePrototype BuildShapePrototype(float radius)
        {
            return InstancingShapePrototype
                .Create<MeshResource>(_RenderDevice, true)
                .Add(GeometryResourceBuilder.CreateSphere(radius, SphereShapeBuilder.Facet, SphereShapeBuilder.Facet))
                .ToPrototype();
        }

        #region Overrides of ShapeBuilder

        /// <inheritdoc />
        public override void Dispose()
        {
            _SphereMeasurementPrototype?.Dispose();
        }

        /// <summary>
        /// Builds the shapes for the visualization.
        /// </summary>
        /// <returns>The shapes as a collection of shape groups.</returns>
        public override IEnumerable<SceneGroup> Build()
        {
            var radius = _Visualization.Radius;
            // A radius at or below zero, within 1e-12, produces no groups and leaves any existing
            // prototype in place.
            if (((double)radius).IsLessThanOrEqualTo(0, 1E-12))
            {
                return new SceneGroup[0];
            }

            // The previous prototype is disposed before being replaced, so repeated Build calls do
            // not keep earlier sphere meshes alive.
            _SphereMeasurementPrototype?.Dispose();
            _SphereMeasurementPrototype = this.BuildShapePrototype(radius);

            return this.BuildSphereShapes(_SphereMeasurementPrototype);
        }

        #endregion
    }
}
