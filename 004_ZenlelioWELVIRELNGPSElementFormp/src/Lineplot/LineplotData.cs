/*
 * Turns segments of form-plot line points into line-plot data. The constructor computes the axis
 * ranges right away. The plotted points, the validity-change positions and the extreme points are
 * built by CreatePlotPoints only when one of the Get methods is first called. X comes either from
 * each point's relative position projected onto the formplot's projection axis, or from a running
 * point index that continues across segments. Y is the deviation: only points that pass
 * PlotPointFilter are plotted or widen the Y range, while tolerance limits always widen it. With
 * no segments, Y falls back to a tolerance that all formplots of the parent's raw data share.
 */
using System;
using WellKnownToleranceLimits = Common.WellKnownToleranceLimits;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;


namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Lineplot
{
   public class LineplotData
   {
      public LineplotData(IReadOnlyList<Segment<LinePoint, LineGeometry>> segments, bool spreadPointsEvenly, int plotPointFilter, bool connectSegments, MultiLineplotData parent)
      {
         SpreadPointsEvenly = spreadPointsEvenly;
         Segments = segments ?? throw new ArgumentNullException(nameof(segments));
         PlotPointFilter = plotPointFilter;
         ConnectSegments = connectSegments;
         Parent = parent ?? throw new ArgumentNullException(nameof(parent));

         // This only wraps CreatePlotPoints in a Lazy, so no points are built until a Get method
         // asks for them. Without this line those methods would dereference a null field.
         InvalidatePlotPoints();
         // This must run after Parent is assigned, because it reads Parent.RawPlotData when
         // Segments is empty.
         CalculateDataMinMax();
      }


      private Lazy<LineplotPointContainer> _PlotPoints;



      private MultiLineplotData Parent { get; }

      private bool SpreadPointsEvenly { get; }

      private int PlotPointFilter { get; }

      private bool ConnectSegments { get; }

      private IReadOnlyList<Segment<LinePoint, LineGeometry>> Segments { get; }


      public double? MinX { get; private set; }

      public double? MaxX { get; private set; }

      public double? MinY { get; private set; }

      public double? MaxY { get; private set; }

      /// <summary>
      /// The usage is relative to the point's own limits, and a missing usage is reported as 0.
      /// </summary>
      private static double GetToleranceUsage(LinePoint value)
      {
         var context = new PointLimitUsageProvider(value, ToleranceUsageMode.Relative);
         return context.GetLimitUsage(value.Deviation, WellKnownToleranceLimits.None) ?? 0;
      }

      /// <summary>
      /// Returns the first formplot's tolerance only if every other formplot has equal upper and
      /// lower limits; for example, limits (-0.1, 0.1) and (-0.1, 0.2) give null. It also gives
      /// null when there are no formplots.
      /// </summary>
      public Tolerance GetUnambiguousGlobalTolerance()
      {
         // Formplots are compared by reference, so separate instances with equal content are all
         // checked.
         var formplots = new HashSet<Formplot<LinePoint, LineGeometry>>(default(ReferenceEqualityComparer<Formplot<LinePoint, LineGeometry>>));
         if (Segments.IsEmpty())
         {
            if (Parent.RawPlotData != null)
            {
               formplots.UnionWith(
                  Parent.RawPlotData.Data
                     .Select(data => data.Formplot.Data));
            }
         }
         else
         {
            formplots.UnionWith(
               Segments
                  .Select(seg => seg.Formplot));
         }

         Tolerance tolerance = null;
         foreach (var formplot in formplots)
         {
            // The first enumerated formplot seeds the tolerance, and every later one is compared
            // against it.
            if (ReferenceEquals(formplot, formplots.First()))
            {
               tolerance = formplot.Tolerance;
            }
            else if (!(tolerance?.Upper).IsEqualTo(formplot.Tolerance?.Upper) ||
               !(tolerance?.Lower).IsEqualTo(formplot.Tolerance?.Lower))
            {
               tolerance = null;
               break;
            }
         }

         return tolerance;
      }

      private DirPointType GetDirPointType(LinePoint point)
      {
         // A deviation of exactly 0 counts as positive.
         return point.Deviation.IsGreaterThanOrEqualTo(0) ? DirPointType.Positive : DirPointType.Negative;
      }


      public DirPoint<LinePoint, LineGeometry>[] GetVisiblePoints()
      {
         return _PlotPoints.Value.VisiblePoints;
      }

      public double[] GetEvaluationLimits()
      {
         return _PlotPoints.Value.EvaluationLimits;
      }

      public DirPoint<LinePoint, LineGeometry> GetExtremeMaxPoint()
      {
         return _PlotPoints.Value.ExtremeMaxPoint;
      }

      public DirPoint<LinePoint, LineGeometry> GetExtremeMinPoint()
      {
         return _PlotPoints.Value.ExtremeMinPoint;
      }


      private void InvalidatePlotPoints()
      {
         _PlotPoints = new Lazy<LineplotPointContainer>(CreatePlotPoints);
      }

      private void CalculateDataMinMax()
      {
         // A null argument means no value yet: (null, 3) gives 3, (2, 3) gives 2, and (null, null)
         // stays null.
         double? CalculateMinimum(double? value1, double? value2)
         {
            if (value1.HasValue && value2.HasValue)
            {
               return Math.Min(value1.Value, value2.Value);
            }
            return value1 ?? value2;
         }

         double? CalculateMaximum(double? value1, double? value2)
         {
            if (value1.HasValue && value2.HasValue)
            {
               return Math.Max(value1.Value, value2.Value);
            }
            return value1 ?? value2;
         }

         IReadOnlyList<Segment<LinePoint, LineGeometry>> plotSegments = Segments;
         double? minXValue = null;
         double? maxXValue = null;
         double? minYValue = null;
         double? maxYValue = null;
         int pointCounter = 0;

         if (!plotSegments.IsEmpty())
         {
            foreach (var segment in plotSegments)
            {
               var projectionAxis = segment.Formplot.ProjectionAxis;
               var geometry = segment.Formplot.Actual;

               foreach (var point in segment.Points)
               {
                  // The X range covers every point, including ones the filter hides, whereas Y
                  // only takes filtered points.
                  var position = GetPosition(point, projectionAxis, geometry);
                  minXValue = CalculateMinimum(minXValue, position);
                  maxXValue = CalculateMaximum(maxXValue, position);
                  if (point.CheckFilter(PlotPointFilter))
                  {
                     minYValue = CalculateMinimum(minYValue, point.Deviation);
                     maxYValue = CalculateMaximum(maxYValue, point.Deviation);
                  }

                  // This counts every point, filtered or not, the same way CreatePlotPoints
                  // numbers points when spreading them evenly.
                  pointCounter++;
               }

               // Both limits feed both the minimum and the maximum, so the range always reaches
               // the limits: deviations 0.02 to 0.05 with tolerance -0.1 to 0.1 give MinY -0.1 and
               // MaxY 0.1.
               if (segment.Formplot.Tolerance?.Lower != null)
               {
                  minYValue = CalculateMinimum(minYValue, segment.Formplot.Tolerance.Lower.Value);
                  maxYValue = CalculateMaximum(maxYValue, segment.Formplot.Tolerance.Lower.Value);
               }

               if (segment.Formplot.Tolerance?.Upper != null)
               {
                  minYValue = CalculateMinimum(minYValue, segment.Formplot.Tolerance.Upper.Value);
                  maxYValue = CalculateMaximum(maxYValue, segment.Formplot.Tolerance.Upper.Value);
               }
            }
         }
         else
         {
            // With no segments, X stays null (or 0 to 0 when spread evenly), and a missing shared
            // limit becomes 0.
            var ambigousTolerance = GetUnambiguousGlobalTolerance();

            if (ambigousTolerance != null)
            {
               minYValue = ambigousTolerance.Lower ?? 0;
               maxYValue = ambigousTolerance.Upper ?? 0;
            }
         }

         MinX = SpreadPointsEvenly ? 0 : minXValue;
         // When spreading evenly, MaxX is the point count, one past the last index: 5 points have
         // indices 0 to 4 and MaxX 5.
         MaxX = SpreadPointsEvenly ? pointCounter : maxXValue;
         MinY = minYValue;
         MaxY = maxYValue;
      }

      private LineplotPointContainer CreatePlotPoints()
      {
         var points = new List<DirPoint<LinePoint, LineGeometry>>();
         var xValues = new List<double>();

         double? minimum = null;
         double? maximum = null;

         var minimumPoint = DirPoint<LinePoint, LineGeometry>.Empty;
         var maximumPoint = DirPoint<LinePoint, LineGeometry>.Empty;

         int pointCounter = 0;
         Segment<LinePoint, LineGeometry> lastSegment = null;

         foreach (var segment in Segments)
         {
            // Skipped segments do not become lastSegment, so the next segment is compared with the
            // previous one that had a formplot.
            if (segment.Formplot == null)
            {
               continue;
            }

            // A separator breaks the line between segments of different formplots, or between
            // every segment when ConnectSegments is false.
            if (lastSegment?.Formplot != segment.Formplot || !ConnectSegments)
            {
               AddSeparatorPoint(points);
            }

            var projectionAxis = segment.Formplot.ProjectionAxis;
            var geometry = segment.Formplot.Actual;

            // These reset for each segment, so no evaluation limit is ever placed across a segment
            // boundary.
            LinePoint lastPoint = null;
            double? lastPosition = null;

            foreach (var point in segment.Points)
            {
               double position = GetPosition(point, projectionAxis, geometry);

               if (lastPoint != null)
               {
                  bool currentPointIsInvalid = point.State.HasFlag(PointState.Invalid);
                  bool lastPointWasInvalid = lastPoint.State.HasFlag(PointState.Invalid);
                  // A limit is recorded where the Invalid flag changes between neighbouring
                  // points, even if the filter hides them. It lies midway between the two:
                  // positions 4 and 6 give 5, and evenly spread indices 3 and 4 give 3.5, since
                  // pointCounter still holds the current index.
                  if (currentPointIsInvalid != lastPointWasInvalid)
                  {
                     if (SpreadPointsEvenly)
                     {
                        xValues.Add(pointCounter - 0.5);
                     }
                     else
                     {
                        xValues.Add((lastPosition.Value + position) / 2);
                     }
                  }
               }

               if (point.CheckFilter(PlotPointFilter))
               {
                  // The deviation travels in the Y component of the direction, and the X
                  // coordinate is the index or the projected position.
                  var dir = new Vector3D(0, point.Deviation, 0);
                  var dirPoint = new DirPoint<LinePoint, LineGeometry>(new Point3D(SpreadPointsEvenly ? pointCounter : position, 0, 0), dir, point, point.Deviation, GetToleranceUsage(point), GetDirPointType(point));
                  points.Add(dirPoint);

                  // Only points whose state is exactly Valid can be extremes. The strict
                  // comparisons keep the first point when deviations tie.
                  if (point.State == PointState.Valid)
                  {
                     if (minimum == null || minimum.Value > point.Deviation)
                     {
                        minimum = point.Deviation;
                        minimumPoint = dirPoint;
                     }

                     if (maximum == null || maximum.Value < point.Deviation)
                     {
                        maximum = point.Deviation;
                        maximumPoint = dirPoint;
                     }
                  }
               }

               lastPoint = point;
               lastPosition = position;
               pointCounter++;
            }

            lastSegment = segment;
         }

         // The extreme points stay Empty when no valid point passed the filter.
         return new LineplotPointContainer(points.ToArray(), xValues.ToArray(), minimumPoint, maximumPoint);
      }

      /// <summary>
      /// Maps a relative position along the line to a coordinate on the projection axis: Position
      /// 0.5, Length 20, offset 3 gives 13, or -7 when the line points against the axis.
      /// </summary>
      private double GetPosition(LinePoint point, ProjectionAxis axis, LineGeometry geometry)
      {
         double offset = 0;
         int coordDirection = 1;
         // For an axis not listed here, the offset stays 0 and the direction stays 1, so the
         // result is Position times Length.
         switch (axis)
         {
            case ProjectionAxis.XAxis:
               offset = geometry.Position.X;
               coordDirection = Math.Sign(geometry.Direction.X);
               break;
            case ProjectionAxis.YAxis:
               offset = geometry.Position.Y;
               coordDirection = Math.Sign(geometry.Direction.Y);
               break;
            case ProjectionAxis.ZAxis:
               offset = geometry.Position.Z;
               coordDirection = Math.Sign(geometry.Direction.Z);
               break;
         }

         // A zero direction component would lose the sign, so it is treated as pointing along the
         // axis.
         if (coordDirection == 0)
         {
            coordDirection = 1;
         }

         return offset + coordDirection * point.Position * geometry.Length;
      }

      private static void AddSeparatorPoint(IList<DirPoint<LinePoint, LineGeometry>> points)
      {
         // This keeps a separator from ever being the first entry.
         if (points.IsEmpty())
         {
            return;
         }

         // A segment whose points were all filtered out adds nothing, so this prevents two
         // separators in a row.
         if (points.Last() == DirPoint<LinePoint, LineGeometry>.Empty)
         {
            return;
         }

         points.Add(DirPoint<LinePoint, LineGeometry>.Empty);
      }
   }
}
