using Zenlelio.WELVIREL.NGPS.Globals;
using DataTypes = Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Line;

/// <summary>
/// Verändert die Position des Textes einer LineElement 
/// </summary>
public class LineTextModification : Modification
{
    public LineTextModification(LineTextModificationPoint pt, Element[] context, double anchorDelta) : base(pt, context)
    {
        AnchorDelta = anchorDelta;
    }

    public double AnchorDelta { get; }

    /// <summary>
    /// Bestimmt den Index der Edge-Gruppe (edges[i-1], edges[i]), die &quot;am nächsten&quot; bei <paramref name="pt"/> ist.
    /// </summary>
    /// <param name="line">Bezogen auf diese <see cref="LineElement"/> wird die Segmentbestimmung ausgeführt.</param>
    /// <param name="pt">Zu bestimmendes Segment bezieht sich auf diesen Punkt.</param>
    /// <returns></returns>
    public static int GetLineSegment(LineElement line, DataTypes.UnitPoint pt)
    {
        // Returns i for the nearest segment (edges[i-1], edges[i]). On a tie the first segment
        // wins. It returns 0 only when there are fewer than two edges, or when no distance is less
        // than MaxValue.
        var dist = double.MaxValue;
        var lSegment = 0;
        for (var i = 1; i < line.Edges.Count; i++)
        {
            var testDist = MathHelper.DistancePoint2BoundedLine(line.Edges[i-1].Location.AsMm, line.Edges[i].Location.AsMm, pt.AsMm);
            if (!(testDist < dist)) continue;

            dist = testDist;
            lSegment = i;
        }

        return lSegment;
    }
}
