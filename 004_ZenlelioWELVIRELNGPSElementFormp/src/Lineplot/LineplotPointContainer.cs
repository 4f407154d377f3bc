/*
 * Holds the result of one lazy CreatePlotPoints run: plotted points with Empty separators, the
 * positions where validity changes, and the extreme deviation points.
 */
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Lineplot
{
   public class LineplotPointContainer
   {
      public DirPoint<LinePoint, LineGeometry>[] VisiblePoints;
      public double[] EvaluationLimits;
      /// <summary>
      /// These are Empty when no exactly Valid point passed the filter.
      /// </summary>
      public DirPoint<LinePoint, LineGeometry> ExtremeMinPoint;
      public DirPoint<LinePoint, LineGeometry> ExtremeMaxPoint;

      public LineplotPointContainer(DirPoint<LinePoint, LineGeometry>[] visiblePoints, double[] evaluationLimits, DirPoint<LinePoint, LineGeometry> extremeMinPoint, DirPoint<LinePoint, LineGeometry> extremeMaxPoint)
      {
         VisiblePoints = visiblePoints;
         EvaluationLimits = evaluationLimits;
         ExtremeMinPoint = extremeMinPoint;
         ExtremeMaxPoint = extremeMaxPoint;
      }
   }
}
