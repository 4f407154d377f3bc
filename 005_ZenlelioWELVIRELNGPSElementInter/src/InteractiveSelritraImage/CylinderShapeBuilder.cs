/*
 * Turns the plot data's per-point maximum tolerance usages into 3D scene groups. Each point with a
 * direction gets a colored bar whose height grows with the usage, a dark base disc and,
 * optionally, a translucent glass tube with a rim circle. Build checks the radius, then rebuilds
 * the three shared instancing prototypes, and only then builds the groups that instance them, so
 * the prototypes must exist before BuildCylinderShapes runs. Bar colors come from GetColor, which
 * picks between the visualization's color scale and the point status. The prototypes are released
 * and replaced on every Build and released again by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using MathTools = Zenlelio.DortaRa.SimpleX.Math;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveSelritraImage
{
  internal class CylinderShapeBuilder : ShapeBuilder
  {
    /// <summary>
    /// Extra height added above GlassTubeHeight for the tube and its rim, so the glass stays just
    /// above a bar clamped to full height.
    /// </summary>
    private const float Delta = 0.01f;
    /// <summary>
    /// Passed as the m and n arguments of the cone builders; FacetHigh is the circle detail and
    /// meets the n &gt;= 4 requirement.
    /// </summary>
    private const uint FacetLow = 2;
    private const uint FacetHigh = 30;

    private readonly CylinderVisualization _Visualization;
    private readonly RenderDevice _RenderDevice;
    /// <summary>
    /// Optional; when null, no tooltips are recorded.
    /// </summary>
    private readonly MultiDictionary<Point3D, TooltipInformation> _Tooltips;

    //
    // Prototypes for unit shapes
    //
    private InstancingShapePrototype _CylinderGlassTubePrototype;
    private InstancingShapePrototype _CylinderGlassBasePrototype;
    private InstancingShapePrototype _CylinderTubeRimPrototype;

    public CylinderShapeBuilder(CylinderVisualization visualization, CadPlotDataHelper plotDataHelper, RenderDevice renderDevice, MultiDictionary<Point3D, TooltipInformation> tooltips = null) : base(plotDataHelper)
    {
      if (plotDataHelper == null)
        throw new ArgumentNullException(nameof(plotDataHelper));

      _Visualization = visualization ?? throw new ArgumentNullException(nameof(visualization));
      _RenderDevice = renderDevice ?? throw new ArgumentNullException(nameof(renderDevice));
      _Tooltips = tooltips;
    }

    /// <summary>
    /// Disposes any prototypes from a previous Build before creating new ones, since radius and
    /// heights can change between builds. The instancing groups created later read these fields.
    /// </summary>
    private void BuildInstancingShapePrototypes()
    {
      _CylinderGlassTubePrototype?.Dispose();
      _CylinderGlassBasePrototype?.Dispose();
      _CylinderTubeRimPrototype?.Dispose();
      //           ______                            
      //          /      \
      //  1 _____| (1)    |
      //        |        |         ___
      //  0.98  | (2)    | ___     |  0.98 * H + Delta * 2 (i.e. GlassTubeHeight + Delta)
      //        |        |    |    |
      //        |________| ___|   _|_
      //                   
      //            |---|  
      //           Delta 
      {
        var builder = InstancingShapePrototype.Create<MeshResource>(_RenderDevice, true);
        // Example: with GlassTubeHeight 20 the tube mesh is 20.01 high and closed at both ends.
        AddClosedCylinderToInstancingShapeBuilder(builder, _Visualization.Radius, _Visualization.GlassTubeHeight + Delta, FacetLow, FacetHigh);
        _CylinderGlassTubePrototype = builder.ToPrototype();
      }


      // Read once here; in auto mode this runs the auto-scaling delegate.
      var heightScaling = _Visualization.HeightScaling;
      {
        // this instancing prototype consists of:
        // ______                            
        // |    |
        // |    |
        //    1 |      
        // -----|      ___ 
        //   2  |        | 0.005 * H
        // -----|      __|_
        // |    |    
        // |    |
        // |    |
        // |    |
        // |____|

        var builder = InstancingShapePrototype.Create<MeshResource>(_RenderDevice, true);
        // Shifts the disc 0.01 below the point along its local axis. With Radius 1 the disc gets
        // radius 1.04 and a height of 0.005 times the scaling.
        builder.PushTransform(Zenlelio.DortaRa.SimpleX.Math.Translation(0, 0, -0.01f));
        AddClosedCylinderToInstancingShapeBuilder(builder, _Visualization.Radius + _Visualization.Radius * 0.04f, 0.005f * heightScaling, FacetLow, FacetHigh);
        builder.PopTransform();
        _CylinderGlassBasePrototype = builder.ToPrototype();
      }

      //
      // Circle that indicates the rim of the glass tube.
      //

      _CylinderTubeRimPrototype =
        InstancingShapePrototype.Create<LineResource>(_RenderDevice, true)
          .PushApplyTransform(Zenlelio.DortaRa.SimpleX.Math.Translation(0, 0, _Visualization.GlassTubeHeight + Delta))
          .Add(GeometryResourceBuilder.CreateCircle(_Visualization.Radius, FacetHigh))
          .PopTransform()
        .ToPrototype();
    }

    /// <summary>
    /// Gets the color of the cylinder
    /// </summary>
    /// <param name="point">Point data containing all tolerance usages</param>
    public override System.Windows.Media.Color GetColor(CadPlotDataHelper.CadPointDataItem point)
    {
      // if nothing is selected, color should use max tolerance usage
      var toleranceUsage = point.TolUsage;

      // Falls back to the status color when TrafficLight mode is set or the point has no tolerance
      // usage. Otherwise the usage, cast to float, is mapped through the color scale.
      return _Visualization.ColorMode != InteractiveSelritraImageColorMode.TrafficLight && toleranceUsage.HasValue
        ? _Visualization.ColorScale.GetWpfColor((float)toleranceUsage.Value)
        : point.Status.GetColor();
    }

    private IEnumerable<SceneGroup> BuildCylinderShapes()
    {
      // Null or empty data yields an empty array before any builder is created.
      var tolUsageMap = PlotDataHelper.PosAndDirToMaxTolUsageMap;
      if (tolUsageMap == null || tolUsageMap.Count == 0)
        return new SceneGroup[] { };

      var infoShapeGroupBuilder = StaticShapeGroup.Create<MeshResource>(_RenderDevice, true);

      // Each instancing group reuses one prototype from BuildInstancingShapePrototypes; only the
      // per-instance transform and appearance are added here.
      var glassTubeGroupBuilder = InstancingShapeGroup.Create(_CylinderGlassTubePrototype);
      var glassBaseGroupBuilder = InstancingShapeGroup.Create(_CylinderGlassBasePrototype);
      var glassTubeRimGroupBuilder = InstancingShapeGroup.Create(_CylinderTubeRimPrototype);

      // These appearances are shared by all instances; only the bar appearance below depends on
      // the point.
      var glassTubeAppearance =
        AppearanceBuilder.Create()
          .SetOpacity(40)
          .SetDiffuseColor(Color3.FromRgb(240, 240, 255))
          .SetSpecularColor(Color3.White)
          .SetSpecularPower(0.5f)
          .SetAmbientColor(Color3.FromRgb(150, 150, 180))
          .ToAppearance();

      var glassBaseAppearanceBuilder =
        AppearanceBuilder.Create()
          .SetDiffuseColor(Color3.FromRgb(60, 60, 70))
          .SetSpecularColor(Color3.White)
          .SetSpecularPower(1f)
          .SetAmbientColor(Color3.FromRgb(60, 60, 70))
          .ToAppearance();

      var mutedGlassAppearance =
        new Appearance(Color3.FromRgb(60, 60, 70), 150);

      // Set once a point with a direction is seen; if no point qualifies, no groups are returned
      // at all.
      var geometry = false;
      foreach (var cad in tolUsageMap)
      {
        var cadPoint = cad.Key;
        var tolUsg = cad.Value.TolUsage;

        var pointColor = GetColor(cad.Value);

        // A point without a direction cannot be oriented, so it gets no shapes and no tooltip.
        if (!cadPoint.Direction.HasValue)
          continue;

        geometry = true;

        var rootPosition = cadPoint.Position.Convert();
        // A negative usage with AutoFlipCylinders set turns the bar against the stored direction.
        // For example, usage -40 flips the bar, while usage 40 or a missing value keeps it.
        var rootOrientation = Orientation3.FromNormal(Zenlelio.DortaRa.SimpleX.Math.Normalize(tolUsg.HasValue && tolUsg.Value < 0 && _Visualization.AutoFlipCylinders
          ? InvertDirection(cadPoint.Direction.Value.Convert())
          : cadPoint.Direction.Value.Convert()));

        var transformation = Zenlelio.DortaRa.SimpleX.Math.AffineTransform(rootOrientation, rootPosition);
        // The same placement in two forms: the matrix serves the static bar geometry, and the
        // transformer serves the instanced tube, base and rim.
        var transformer = new StandardTransformer(rootPosition, rootOrientation);

        // Height is the absolute usage taken as a percentage of the tube height. Usage 50 with
        // GlassTubeHeight 20 gives 10; usage -150 gives 30, which the next step clamps to 20; no
        // usage gives 0.
        var virtualCylinderHeight = tolUsg.HasValue ? (float)(System.Math.Abs(tolUsg.Value) / 100.0 * _Visualization.GlassTubeHeight) : 0;

        // limit to cylinder height scaling
        if (virtualCylinderHeight > _Visualization.GlassTubeHeight)
          virtualCylinderHeight = _Visualization.GlassTubeHeight;
        // the virtual cylinder should be slightly bigger than the glass cylinder so we can see it.
        var radiusOffset = _Visualization.Radius + 0.02f;

        var appearanceTolInfoMetal =
          AppearanceBuilder.Create()
            .SetDiffuseColor(pointColor.ConvertToColor3())
            .SetSpecularColor(Color3.LightGray)
            .SetSpecularPower(1f)
            .SetAmbientColor(pointColor.ConvertToColor3())
            .ToAppearance();

        // Bar body plus a top cap moved to the bar's height, both in the point's frame; the two
        // pops restore the builder for the next point.
        infoShapeGroupBuilder
          .NewShape(appearanceTolInfoMetal)
          .PushTransform(transformation)
          .Add(GeometryResourceBuilder.CreateCone(radiusOffset, radiusOffset, virtualCylinderHeight, FacetLow, FacetHigh))
          .PushApplyTransform(Zenlelio.DortaRa.SimpleX.Math.Translation(0, 0, virtualCylinderHeight))
          .Add(GeometryResourceBuilder.CreateCone(radiusOffset, 0.0f, FacetHigh))
          .PopTransform()
          .PopTransform();

        glassBaseGroupBuilder.AddShape(glassBaseAppearanceBuilder, transformer);

        // The tooltip is keyed at the point shifted by the bar height along the stored direction.
        _Tooltips?.Add(cadPoint.Position + cadPoint.Direction.Value * virtualCylinderHeight, new TooltipInformation(TooltipInformationValue.MaximumToleranceUsage(), cadPoint.Tag as Zenlelio.WELVIREL.PiWeb.InspectionPlan.IInspectionPlanEntity, cad.Value.DataItem));

        if (_Visualization.ShowGlassTubes)
        {
          glassTubeGroupBuilder.AddShape(glassTubeAppearance, transformer);

          glassTubeRimGroupBuilder.AddShape(mutedGlassAppearance, transformer);
        }
      }

      // Groups are added as tube, rim, base, then bars; the tube and rim groups are left out when
      // glass tubes are hidden.
      var result = new List<SceneGroup>();

      if (geometry)
      {
        if (_Visualization.ShowGlassTubes)
        {
          result.Add(glassTubeGroupBuilder.ToShapeGroup());
          result.Add(glassTubeRimGroupBuilder.ToShapeGroup());
        }

        result.Add(glassBaseGroupBuilder.ToShapeGroup());
        result.Add(infoShapeGroupBuilder.ToShapeGroup());
      }

      return result;
    }

    /// <summary>
    /// Adds a closed cylinder to the given instancing shape builder, using its relative coordinate system;
    /// this means that the bottom begins at (0,0,0) and grows to (0,0,height).
    /// </summary>
    /// <param name="builder">Destination instancing shape builder.</param>
    /// <param name="radius">The radius of the cylinder.</param>
    /// <param name="height">The height of the cylinder.</param>
    /// <param name="m">The number of vertices (((m - 2) * n) + 2) to generate.</param>
    /// <param name="n">The detail level with n >= 4.</param>
    private static void AddClosedCylinderToInstancingShapeBuilder(IInstancingShapePrototypeBuilder<MeshResource> builder, float radius, float height, uint m, uint n)
    {
      // Adds a side wall from z 0 to height, a cap at the origin, and a second cap moved to the
      // top. The Push/Pop pair keeps that offset from reaching later additions.
      builder.Add(GeometryResourceBuilder.CreateCone(radius, radius, height, m, n));
      builder.Add(GeometryResourceBuilder.CreateCone(radius, 0, n));
      builder.PushApplyTransform(Zenlelio.DortaRa.SimpleX.Math.Translation(0, 0, height));
      builder.Add(GeometryResourceBuilder.CreateCone(radius, 0, n));
      builder.PopTransform();
    }

    /// <summary>
    /// Inverts the given direction; i.e. all coordinates are multiplied by -1.
    /// </summary>
    /// <param name="dir">The direction to invert.</param>
    private static Direction3 InvertDirection(Direction3 dir)
    {
      return new Direction3(dir.X * -1, dir.Y * -1, dir.Z * -1);
    }

    /// <summary>
    /// The null checks let this run before any Build; the fields still hold their references
    /// afterwards.
    /// </summary>
    public override void Dispose()
    {
      _CylinderGlassTubePrototype?.Dispose();
      _CylinderGlassBasePrototype?.Dispose();
      _CylinderTubeRimPrototype?.Dispose();
    }

    public override IEnumerable<SceneGroup> Build()
    {
      // IF the size is 0 we shouldn't show anything
      if (DoubleCompareExtensions.IsLessThanOrEqualTo(_Visualization.Radius, 0, 1e-12)) 
        return new Zenlelio.DortaRa.SimpleX.SceneGroup[0];

      BuildInstancingShapePrototypes();

      return BuildCylinderShapes();
    }
  }
}
