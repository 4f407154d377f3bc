/*
 * Represents one vertex of a line as a drag handle: it draws the grip, reports its location and
 * snap lines, and states whether it can be connected. The handle stores the vertex's position in
 * the edge list when it is created, not the edge itself, so every property reads whatever edge now
 * sits at that index. Connectable and GetGraphicsPath check the index range, while Location and
 * SnapLines index directly. LineModificationHelper uses the stored index to choose which vertex to
 * preview, snap and commit.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Cursors = System.Windows.Input.Cursors;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
    /// <summary>
    /// Represents a line edge modification point.
    /// </summary>
    public class LineModificationPoint : ModificationPoint
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="edge">The edge.</param>
        public LineModificationPoint(Edge edge) : base(edge.EdgeCollection.Parent, Cursors.Cross)
        {
            // The index is fixed at construction; inserting or removing edges afterwards makes it
            // refer to a different edge or fall out of range.
            EdgeIndex = edge.EdgeCollection.IndexOf(edge);
        }

        #region Methods and Properties

        public override bool Connectable
        {
            get
            {
                // Only the two ends of a line can be connected; inner edges and an out-of-range
                // index give false.
                Edge edge = EdgeIndex >= 0 && EdgeIndex < Line.Edges.Count ? Line.Edges[EdgeIndex] : null;
                return edge != null && (edge.Type == EdgeType.Start || edge.Type == EdgeType.End);
            }
        }

        /// <summary>
        /// Returns the modification point location.
        /// </summary>
        public override Zenlelio.WELVIREL.Globals.UnitPoint Location
        {
            get
            {
                // No range check; EdgeIndex must still be valid for the line's current edges.
                return Line.Edges[EdgeIndex].Location;
            }
        }

        /// <summary>
        /// Returns the lines parent element.
        /// </summary>
        public LineElement Line
        {
            get { return (LineElement) Element; }
        }

        /// <summary>
        /// Returns the edge index.
        /// </summary>
        public int EdgeIndex
        {
            get;
        }

        /// <summary>
        /// Returns the snapping mode of this modification point.
        /// </summary>
        public override SnappingMode Snapping
        {
            // Edge handles do not snap to the grid; LineModificationHelper.SnapEdge does its own
            // edge and angle snapping.
            get { return SnappingMode.DefaultNoSnapToGrid; }
        }

        /// <summary>
        /// Returns the modification point shape as graphics path.
        /// </summary>
        public override Geometry GetGraphicsPath(double zoom)
        {
            Edge edge = EdgeIndex >= 0 && EdgeIndex < Line.Edges.Count ? Line.Edges[EdgeIndex] : null;
            if (edge != null)
            {
                // A connected edge is drawn as a circle whose diameter is the grip size divided by
                // zoom. For example, a grip of 2 mm at zoom 2 gives a radius of 0.5 mm.
                if (edge.ElementConnectionValid)
                {
                    Vector radius = (Vector) ModifyPointGripSize.AsMm;
                    radius = radius / zoom / 2.0;
                    return new EllipseGeometry(Location.AsMm, radius.X, radius.Y);
                }
                if (edge.Type == EdgeType.Middle)
                {
                    // An inner edge gets a diamond 1.2 times the grip size: the polygon joins the
                    // midpoints of the sides of a square centred on the edge.
                    Vector halfSize = 1.2 * (Vector) ModifyPointGripSize.AsMm;
                    halfSize = halfSize / zoom;
                    Rect rect = new Rect(Location.AsMm - halfSize / 2.0, halfSize);
                    return WpfTools.CreatePolygonGeometry(true, false, new Point
                                (rect.Left, rect.Top + rect.Height / 2.0),
                                new Point
                                (rect.Left + rect.Width / 2.0, rect.Top),
                                new Point
                                (rect.Right, rect.Top + rect.Height / 2.0),
                                new Point
                                (rect.Left + rect.Width / 2.0, rect.Bottom));
                }
                return base.GetGraphicsPath(zoom);
            }
            return base.GetGraphicsPath(zoom);
        }

        /// <summary>
        /// Generates snap lines to the edge location.
        /// </summary>
        public override SnapLine[] SnapLines
        {
            get
            {
                // The local edge location is mapped to global millimetres so both snap lines pass
                // through the vertex on the page.
                Point pt = Line.Element2Global(Line.Edges[EdgeIndex].Location).AsMm;
                return new[]{
                    SnapLine.CreateLineSnapLine(SnapLineOrientation.Horizontal, pt),
                    SnapLine.CreateLineSnapLine(SnapLineOrientation.Vertical, pt)
                };
            }
        }
        #endregion

        #region Overrides

        public override void Draw(DrawingContext dc, bool highlight, double zoom)
        {
            // The boolean argument passed as true and the line-specific orange default brush set
            // these handles apart from standard ones.
            DrawInternal(dc, highlight, true, zoom, HighlightModificationPointBrush, DefaultLineModificationPointBrush);
        }

        #endregion

        #region Member

        /// <summary>
        /// A frozen brush cannot be changed and can be shared by all handles without being copied.
        /// </summary>
        private static readonly Brush DefaultLineModificationPointBrush = (Brush) new SolidColorBrush(Color.FromArgb(0xFF, 0xEA, 0xB5, 0x64)).GetAsFrozen();

        #endregion
    }
}
