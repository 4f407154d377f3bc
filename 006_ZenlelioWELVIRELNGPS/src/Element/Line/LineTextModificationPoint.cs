using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Globals;
using DataTypes = Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Line;

/// <summary>
/// Modifikationspunkt der die Verschiebung des Lines-Textes erlaubt
/// </summary>
public class LineTextModificationPoint : DefaultModificationPoint
{
    #region Constructor
    
    /// <summary>
    /// This constructor creates the point that moves the text. The other constructor creates an
    /// ordinary resize point.
    /// </summary>
    public LineTextModificationPoint(LineLabelElement lineLabel) : base(lineLabel, DefaultModificationPointType.Top)
    {
        IsPositionChangePoint = true;
    }

    public LineTextModificationPoint(LineLabelElement lineLabel, DefaultModificationPointType type) : base(lineLabel, type)
    {
        IsPositionChangePoint = false;
    }

    #endregion
    #region Properties

    /// <summary>
    /// Gibt die Position des ModificationPoint zurück
    /// </summary>
    public override DataTypes.UnitPoint Location
    {
        get
        {
            if (!IsPositionChangePoint)
            {
                return base.Location;
            }

            // if IsPositionChangePoint = true -> new Modificationspunkt für Textverschiebung
            return (DataTypes.UnitPoint)LineLabel.Transform.Size / 2d;
        }
    }

    /// <summary>
    /// Gibt das Cursorbild des MouseModificationPointer bei überschreiten des ModificationPoints mit der Maus zurück 
    /// </summary>
    public override Cursor MouseCursor
    {
        get
        {
            if (!IsPositionChangePoint)
            {
                return base.MouseCursor;
            }

            // if IsPositionChangePoint = true -> new Modificationspunkt für Textverschiebung
            return Cursors.Cross;
        }
    }

    /// <summary>
    /// Gibt an ob es sich um einen Modificationspunkt zum Verschieben des Texts handelt.
    /// </summary>
    public bool IsPositionChangePoint { get; }

    /// <summary>
    /// Gibt das assoziierte <see cref="LineLabelElement"/> zurück.
    /// </summary>
    private LineLabelElement LineLabel => (LineLabelElement)Element;

    /// <summary>
    /// Gibt die assoziierte <see cref="LineElement"/> zurück.
    /// </summary>
    private LineElement Line => LineLabel.Line;

    #endregion
    #region Methods

    /// <summary>
    /// Zeichnet den Modificationspunkt auf den Übergebenen DrawingContext
    /// </summary>
    /// <param name="dc">Zeichen-Kanvas.</param>
    /// <param name="highlight">Highlight.</param>
    /// <param name="zoom">Zoom.</param>
    public override void Draw(DrawingContext dc, bool highlight, double zoom)
    {
        // Undoes the line's render transform and then applies the label's transform, so drawing
        // happens in label coordinates. Both Pop calls must match these two pushes.
        var invertLineMatrix = Line.GlobalRenderTransform.Value;
        invertLineMatrix.Invert();
        dc.PushTransform(new MatrixTransform(invertLineMatrix));
        dc.PushTransform(LineLabel.GlobalRenderTransform);
        if (IsPositionChangePoint)
        {
            // The pen is about 1 px wide at 96 dpi (0.2646 mm), divided by zoom so it stays
            // constant on screen.
            var pen = new Pen(SystemColors.GradientActiveCaptionBrush, 0.26458333333333334 / zoom);
            var borderRect = new Rect(LineLabel.Transform.Size.AsMm);
            dc.DrawRectangle(null, pen, borderRect);

            // if IsPositionChangePoint = true -> new Modificationspunkt für Textverschiebung
            dc.DrawGeometry(Brushes.CornflowerBlue, pen, GetGraphicsPath(zoom));
        }
        else
        {
            base.Draw(dc, highlight, zoom);
        }

        dc.Pop();
        dc.Pop();
    }

    /// <summary>
    /// Gibt die Geo-Grafik des Modificationspunkts zurück
    /// </summary>
    /// <param name="zoom">Zoom.</param>
    public override Geometry GetGraphicsPath(double zoom)
    {
        if (IsPositionChangePoint)
        {
            // if IsPositionChangePoint = true -> new Modificationspunkt für Textverschiebung
            return new EllipseGeometry(
                new Rect(
                    (Point)((Vector)LineLabel.Transform.Size.AsMm / 2d - (Vector)ModifyPointGripSize.AsMm / zoom / 2d),
                    (Vector)ModifyPointGripSize.AsMm / zoom)
            );
        }
        else
        {
            return base.GetGraphicsPath(zoom);
        }
    }

    /// <summary>
    /// Erstellt eine neue Modifikation
    /// </summary>
    /// <param name="locationDelta">Vektor um den die Koordinaten des Punktes an der Position (0, 0) angepasst werden.</param>
    /// <param name="context">Context.</param>
    public override Modification CreateModification(Vector locationDelta, Element[] context)
        => IsPositionChangePoint
            ? new LineTextModification(this, context, CalculateAnchorDelta(Line.Global2Element(LineLabel.Element2Global(Location, false), false) + new DataTypes.UnitPoint(locationDelta)))
            : base.CreateModification(locationDelta, context);

    /// <summary>
    /// Bestimmt das delta zwischen Text-Bindung und <paramref name="value"/>.
    /// </summary>
    /// <param name="value">Der fragliche Punkt.</param>
    /// <returns>Der bestimmte delta-Wert.</returns>
    private double CalculateAnchorDelta(DataTypes.UnitPoint value)
    {
        var distance = 0.0;

        // A zero-length line gives a delta of 0, which avoids dividing by zero.
        if (Line.Length > DataTypes.UnitValue.Zero)
        {
            var lSegment = LineTextModification.GetLineSegment(Line, value) - 1;

            // Falls back to the nearest edge when no segment is found. The edge's path distance
            // from the start is then used.
            if (lSegment < 0)
            {
                Edge? edge = null;
                var minDist = new DataTypes.UnitValue(float.MaxValue, DataTypes.PageUnit.Mm);
                foreach (var line in Line.Edges)
                {
                    var distance1 = line.Location.DistanceTo(value);
                    if (distance1 >= minDist) continue;

                    minDist = distance1;
                    edge = line;
                }

                var dist = DataTypes.UnitValue.Zero;
                for (var i = Line.Edges.IndexOf(edge); i > 0; i--)
                {
                    dist += Line.Edges[i].DistanceToPrevious;
                }
                // The anchor is a fraction of the total length. Example: a point 30 along a 100
                // line with anchor 0.5 gives -0.2.
                distance = dist / Line.Length - Line.Text.Anchor;
            }
            else
            {
                var dist = DataTypes.UnitValue.Zero;
                for (var i = 0; i < lSegment; i++)
                {
                    dist += Line.Edges[i].DistanceToNext;
                }

                var projectionValue = MathHelper.ProjectionLocation(Line.Edges[lSegment].Location.AsMm, Line.Edges[lSegment + 1].Location.AsMm, value.AsMm);
                // The projection is clamped to the segment, so the result stays between 0 and 1 of
                // the path before the anchor is subtracted.
                projectionValue = Math.Max(0, projectionValue);
                projectionValue = Math.Min(1, projectionValue);

                // Example: preceding segments 40, a current segment of 20 and a projection of 0.5
                // give a distance of 50.
                dist += projectionValue * Line.Edges[lSegment].DistanceToNext;
                distance = dist / Line.Length - Line.Text.Anchor;
            }
        }
        return distance;
    }

    #endregion
}
