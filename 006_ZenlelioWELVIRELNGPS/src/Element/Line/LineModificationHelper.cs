/*
 * Supplies a line element's editing handles and snap lines, builds modifications for dragged
 * edges, text and the whole line, draws their previews, and applies them to the line's edges,
 * transform and connections. Modification points from ModificationPoints feed the
 * CreateModification overloads. The resulting Modification is drawn by PreviewModification and
 * DrawSnapLines, then committed by PerformModification. SnapEdge computes one snapped edge delta
 * that the preview, the snap-line drawing and the commit all use, so the preview shows what is
 * applied. PreviewLineModification stores the moved transform in _TransformMatrix, and
 * DrawSnapLines reads it later in the same drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using GlobalsMathHelper = Zenlelio.WELVIREL.NGPS.Globals.MathHelper;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
    /// <summary>
    /// This class provides methods to perform arbitrary modifications and to preview user induced changes.
    /// </summary>
    public class LineModificationHelper : ModificationHelper
    {
        #region Fields

        /// <summary>
        /// Last matrix built by PreviewLineModification for a whole-line move. DrawSnapLines reuses
        /// it, so it only matches the current drag after the preview has run; before that it is the
        /// identity or the previous drag's value.
        /// </summary>
        private Matrix _TransformMatrix = Matrix.Identity;

        #endregion

        #region Constructor

        public LineModificationHelper(LineElement line) : base(line)
        {
            // Starts with snapping to all snap lines; the property belongs to the base helper.
            SnapPolicy = SnapLinePolicy.SnapToAll;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the lines parent element cast as line.
        /// </summary>
        private LineElement Line
        {
            // Plain cast with no type check; the constructor only accepts a LineElement, so
            // Element is expected to stay one.
            get { return (LineElement) Element; }
        }

        public override SnapLine[] SnapLines
        {
            get
            {
                // Capacity is the four border lines plus a horizontal and a vertical line per
                // edge. For example, 3 edges reserve 10 slots; the list only fills that far when
                // no edge is connected.
                List<SnapLine> snapLines = new List<SnapLine>(4 + Line.Edges.Count * 2);

                // A pinned line offers no snap lines at all, so an empty array is returned.
                if (!Element.Pinned)
                {
                    Rect bounds = Element.GlobalSnapLineBounds;

                    // Snap lines based on the bounding rect borders.
                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, bounds));
                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, bounds));
                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, bounds));
                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, bounds));

                    // Generate snap lines based on the bounding box edges.
                    // Only those edges which are currently not connected to anything are snap line anchors.
                    foreach (Edge edge in Line.Edges.Where(e => !e.ElementConnectionValid))
                    {
                        // Edge locations are element-local, so each one is mapped to global
                        // coordinates in millimetres before it anchors a snap line.
                        Point snapPoint = Line.Element2Global(edge.Location).AsMm;
                        snapLines.Add(SnapLine.CreateLineSnapLine(SnapLineOrientation.Horizontal, snapPoint));
                        snapLines.Add(SnapLine.CreateLineSnapLine(SnapLineOrientation.Vertical, snapPoint));
                    }
                }

                return snapLines.ToArray();
            }
        }

        /// <summary>
        /// Returns a modification point enumerator where each modification point
        /// represents an edge of this line.
        /// </summary>
        public override IEnumerable<ModificationPoint> ModificationPoints
        {
            get
            {
                // A pinned line gets an empty list, so no handles are shown or hit.
                List<ModificationPoint> mpts = new List<ModificationPoint>();

                if (!Line.Pinned)
                {
                    // Order: the body handle for moving the whole line, one handle per edge, then
                    // five handles for the label when it is visible.
                    mpts.Add(new DefaultModificationPoint(Element, DefaultModificationPointType.ElementBody));
                    mpts.AddRange(Line.Edges.Select(edge => new LineModificationPoint(edge)));

                    if (Line.TextVisible)
                    {
                        // One label handle without a side argument plus four side handles;
                        // CreateModification sends all of them to the handle's own
                        // CreateModification.
                        mpts.Add(new LineTextModificationPoint(Line.Text));
                        mpts.Add(new LineTextModificationPoint(Line.Text, DefaultModificationPointType.Left));
                        mpts.Add(new LineTextModificationPoint(Line.Text, DefaultModificationPointType.Right));
                        mpts.Add(new LineTextModificationPoint(Line.Text, DefaultModificationPointType.Top));
                        mpts.Add(new LineTextModificationPoint(Line.Text, DefaultModificationPointType.Bottom));
                    }
                }

                return mpts;
            }
        }

        /// <summary>
        /// Lines do not need a selection rect, because the hit test for a line is pixel-perfect.
        /// We don't disable it because the line can be moved.
        /// </summary>
        public override bool BoundingRectVisible
        {
            // Always false; the pixel-accurate hit test of the line is used instead of a selection
            // rectangle.
            get { return false; }
        }

        public override UndoRedoHint GetUndoRedoHint(Modification modification)
        {
            // Edits stay per element unless an unpinned line gets an edge connected to another
            // element; the whole page is then recorded for undo, because a connection can change
            // other elements too, such as the merged and removed line in PerformModification.
            var hint = UndoRedoHint.SingleElements;
            if (!Line.Pinned && modification is LineModification && ((LineModification) modification).IsConnected)
            {
                hint = UndoRedoHint.WholePage;
            }
            return hint;
        }

        #endregion

        #region Methods

        public override Modification CreateModification(ModificationPoint point, Element[] context, Vector locationDelta, double zoom)
        {
            // Returns null for a point this helper does not handle, such as a label handle whose
            // element is not a LineLabelElement.
            Modification mod = null;

            if (point is LineModificationPoint)
            {
                mod = new LineModification((LineModificationPoint) point, context, locationDelta);
            }
            else if (point is LineTextModificationPoint)
            {
                // Label handles build their own modification and skip the zoom argument.
                return ((LineTextModificationPoint) point).CreateModification(locationDelta, context);
            }
            else if (point is DefaultModificationPoint)
            {
                mod = base.CreateModification(point, context, locationDelta, zoom);
            }
            else
            {
                if (point.Element is LineLabelElement)
                {
                    // Points belonging to the line's label element are handed to the label's own
                    // helper.
                    mod = Line.Text.ModificationHelper.CreateModification(point, context, locationDelta, zoom);
                }
            }

            return mod;
        }

        public override Modification CreateModification(ModificationPoint point, Element[] context, ConnectionPointInfo connPt)
        {
            // Only edge handles can be connected. A missing connection point gives null, so a
            // caller can fall back to the delta-based overload.
            Modification mod = null;

            if (point is LineModificationPoint && connPt != null)
            {
                mod = new LineModification((LineModificationPoint) point, context, connPt);
            }

            return mod;
        }

        public override Modification CreateModification(ModificationPoint point, Element[] context, Element selritraPointTargetElement, Point3D? selritraPt)
        {
            Modification mod = null;

            // Both the target element and the 3D point are needed; if either is missing the result
            // is null.
            if (point is LineModificationPoint && selritraPointTargetElement != null && selritraPt != null)
            {
                mod = new LineModification((LineModificationPoint) point, context, selritraPointTargetElement, (Point3D) selritraPt);
            }

            return mod;
        }

        public override void PreviewModification(DrawingContext dc, Modification modification, double zoom, bool snapToGrid)
        {
            // No modification preview if the element is locked
            if (modification == null || Line.Pinned)
            {
                return;
            }

            if (modification is LineModification)
            {
                // The type checks run in this order. A LineModification or LineTextModification is
                // matched before the label-source and DefaultModification checks.
                PreviewLinePointModification((LineModification) modification, dc, zoom, snapToGrid);
            }
            else if (modification is LineTextModification)
            {
                PreviewLineTextModification((LineTextModification) modification, dc, zoom);
            }
            else if (modification.Source is LineLabelElement)
            {
                Line.Text.ModificationHelper.PreviewModification(dc, modification, zoom, snapToGrid);
            }
            else if (modification is DefaultModification)
            {
                PreviewLineModification((DefaultModification) modification, dc, zoom);
            }
        }

        private void PreviewLinePointModification(LineModification mod, DrawingContext dc, double zoom, bool snapToGrid)
        {
            if (mod.Source == Line)
            {
                // The edge list is copied into element-local points, and only the dragged index is
                // replaced by its previewed location.
                int modIdx = ((LineModificationPoint) mod.ModificationPoint).EdgeIndex;
                List<Point> pts = new List<Point>();
                foreach (Edge edge in Line.Edges)
                {
                    // pts.Count equals the index of the current edge, so this is true exactly
                    // once, at the dragged edge.
                    if (pts.Count == modIdx)
                    {
                        // Precedence of the previewed location: a real connection point first,
                        // then a selritra point on the target element, and otherwise the edge
                        // moved by the snapped delta. PerformModification applies the same three
                        // cases.
                        if (mod.IsConnected)
                            pts.Add(Line.Global2Element(mod.ConnectionPoint.ConnectionPoint.GetGlobalLocation(mod.ConnectionPoint.TargetElement)).AsMm);
                        else if (mod.SelritraPointTargetElement != null && mod.SelritraPoint != null)
                            pts.Add(Line.Global2Element(mod.SelritraPointTargetElement.Element2Global(
                                    SelritraConnectionPoint.GetLocation(mod.SelritraPointTargetElement, (Point3D) mod.SelritraPoint))).AsMm);
                        else
                            pts.Add(edge.Location.AsMm + SnapEdge((LineModificationPoint) mod.ModificationPoint, mod, snapToGrid));
                    }
                    else
                        pts.Add(edge.Location.AsMm);
                }

                // Points are element-local, so the line's global render transform is pushed before
                // drawing and popped right after.
                dc.PushTransform(Line.GlobalRenderTransform);
                Pen pen = ModificationPreviewPen.Clone();
                // Dividing by zoom keeps the preview stroke at the same on-screen thickness at
                // every zoom level.
                pen.Thickness /= zoom;
                dc.DrawGeometry(null, pen, WpfTools.CreatePolygonGeometry(false, true, pts));
                dc.Pop();

                if ((mod.IsConnected || (mod.SelritraPointTargetElement != null && mod.SelritraPoint != null)))
                {
                    // The connection target is marked with a square 6/zoom wide and centred on its
                    // global location, so its on-screen size stays constant while zooming. The
                    // rectangle is drawn without the line transform because that point is already
                    // global.
                    pen = new Pen(SystemColors.HighlightBrush, 25.4 / 96.0);
                    Size size = new Size(6.0 / zoom, 6.0 / zoom);
                    Point pt = mod.IsConnected
                                   ? mod.ConnectionPoint.ConnectionPoint.GetGlobalLocation(mod.ConnectionPoint.TargetElement).AsMm
                                   : mod.SelritraPointTargetElement.Element2Global(
                                       SelritraConnectionPoint.GetLocation(mod.SelritraPointTargetElement,
                                                                       (Point3D) mod.SelritraPoint)).AsMm;
                    // Rect takes a top-left corner, so the point is shifted by half the size to
                    // centre the square on the target.
                    pt.Offset(-size.Width/2, -size.Height/2);
                    dc.DrawRectangle(null, pen, new Rect(pt, size));
                }
            }
        }

        public override void DrawSnapLines(DrawingContext dc, Modification mod, double zoom, bool snapToGrid, SnapLine[] targetSnapLines = null)
        {
            if (mod != null)
            {
                if (mod is LineModification && mod.Source == Line)
                {
                    // Recomputes the snapped edge location in the same way as the preview, so the
                    // drawn snap lines match the previewed edge position.
                    int idx = ((LineModificationPoint) mod.ModificationPoint).EdgeIndex;
                    UnitPoint globalLocation = new UnitPoint(Line.Edges[idx].Location.AsMm + SnapEdge((LineModificationPoint) mod.ModificationPoint, (LineModification) mod, snapToGrid));
                    // A near-zero sized rectangle at the global edge location stands in for a
                    // single point in the snap-line matching.
                    Rect modRect = new Rect(Line.Element2Global(globalLocation).AsMm, new Size(0.0001, 0.0001));
                    SnapLineHelper.DrawSnapLines(targetSnapLines, dc, zoom, modRect);
                }
                else if (mod is DefaultModification)
                {
                    // Uses the local path bounds moved by the matrix from the last
                    // PreviewLineModification. That is why the preview must run before this method
                    // in each frame.
                    Rect rect = Element.ElementPath.Bounds;
                    rect.Transform(_TransformMatrix);
                    SnapLineHelper.DrawSnapLines(targetSnapLines, dc, zoom, rect);
                }
            }
        }

        private void PreviewLineTextModification(LineTextModification mod, DrawingContext dc, double zoom)
        {
            dc.PushTransform(Element.GlobalRenderTransform);

            // Finds where the label anchor would land after the drag and which segment of the line
            // it falls on.
            UnitPoint newLbl = Line.Text.CalculateAnchorLocation(Line.Text.Anchor + mod.AnchorDelta);
            int lineSeg = LineTextModification.GetLineSegment(Line, newLbl);
            // Segment indices start at 1: segment n runs from edge n-1 to edge n. A result of 0 or
            // less means no segment was found, and nothing is drawn.
            if (lineSeg > 0)
            {
                // Highlights the target segment in red at the line's own pen width and marks the
                // new anchor with a dot whose radius is 1/zoom.
                dc.DrawLine(new Pen(Brushes.Red, Line.LinePen.Width), Line.Edges[lineSeg - 1].Location.AsMm, Line.Edges[lineSeg].Location.AsMm);
                dc.DrawEllipse(Brushes.CornflowerBlue, null, newLbl.AsMm, 1 / zoom, 1 / zoom);
            }

            dc.Pop();
        }

        private void PreviewLineModification(DefaultModification modification, DrawingContext dc, double zoom)
        {
            // Only location changes get a preview; other DefaultModification types draw nothing
            // here.
            if (modification.ModificationType == DefaultModificationType.Location)
            {
                // Works on a copy of the transform, so the preview never changes the element
                // itself.
                ElementTransform elementTransform = new ElementTransform(Element.Transform);
                // If the transform does not allow moving, the copy keeps its location and the
                // preview shows the line in place.
                if (Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
                {
                    elementTransform.Location += new UnitPoint(modification.Delta);
                }

                _TransformMatrix = Matrix.Identity;
                // Matrix order: the element's moved transform, rotated about its centre for the
                // new size, then the parent's global transform, giving element-local to global.
                _TransformMatrix *= elementTransform.ToMatrix(Element.GetCenterPoint(elementTransform.Size).AsMm, true).Value;
                if (Element.Parent != null)
                {
                    _TransformMatrix *= Element.Parent.GlobalRenderTransform.Value;
                }

                // Copied into a local so the lambda below captures a stable value instead of the
                // field.
                var matrix = _TransformMatrix;
                var pts = new List<Point>(Line.Edges.Count);
                // The edges are mapped with the moved transform, which matches
                // how PerformModification shifts Transform.Location.
                pts.AddRange(Line.Edges.Select(edge => matrix.Transform(edge._Location.AsMm)));
                dc.DrawGeometry(null, CreatePreviewPen(zoom), WpfTools.CreatePolygonGeometry(false, true, pts));
            }
        }

        /// <summary>
        /// Previews this line while a different element is being edited. It branches on whether the
        /// line itself is part of the modification's context.
        /// </summary>
        public void PreviewModificationForLines(DrawingContext dc, Modification modification, double zoom, bool snapToGrid)
        {
            // No modification preview if the element is locked
            if (modification == null || Line.Pinned)
            {
                return;
            }

            // Preview for non-line elements that is linked to the line.
            if (modification.Context.Contains(Line))
            {
                // When the line is in the context, its own modification types get their usual
                // preview; any other modification falls back to the edge-by-edge preview.
                if (modification is LineModification)
                {
                    PreviewLinePointModification((LineModification) modification, dc, zoom, snapToGrid);
                }
                else if (modification is LineTextModification)
                {
                    PreviewLineTextModification((LineTextModification) modification, dc, zoom);
                }
                else if (modification.Source is LineLabelElement)
                {
                    Line.Text.ModificationHelper.PreviewModification(dc, modification, zoom, snapToGrid);
                }
                else
                {
                    PreviewLineByEdges(dc, modification, zoom);
                }
            }
            else
            {
                // The line is not edited itself but may follow its parent or connected elements,
                // so it is redrawn from its edges.
                PreviewLineByEdges(dc, modification, zoom);
            }
        }

        private void PreviewLineByEdges(DrawingContext dc, Modification modification, double zoom)
        {
            Edge[] edges = Line.Edges.ToArray();
            // Fewer than two edges cannot form a segment, so nothing is drawn.
            if (edges.Length <= 1)
            {
                return;
            }

            List<Point> locs = new List<Point>(edges.Length);
            // True when the line is one of the modified elements, in which case a whole-selection
            // move also moves its free edges.
            bool belowLine = modification.Context.Contains(Line);
            for (int edgeIdx = 0; edgeIdx < edges.Length; edgeIdx++)
            {
                Edge edge = edges[edgeIdx];
                // Only the first and last edges can be attached to another element; inner edges
                // always go through CalculateGlobalLocation.
                if (edgeIdx == 0 || edgeIdx == edges.Length - 1)
                {
                    var connectedElement = edge.FindConnectedElement();
                    if (connectedElement != null)
                    {
                        // the edges of an inserted line are modified directly
                        var conPt = edge.GetConnectionPoint(connectedElement);
                        // A connected end follows the previewed location of its connection point,
                        // so the line stays attached to an element that is being moved or resized.
                        locs.Add(conPt.GetGlobalPreviewLocation(connectedElement, modification).AsMm);
                    }
                    else
                    {
                        // normal element
                        Point globalLocation = CalculateGlobalLocation(edge.Location.AsMm, modification);
                        DefaultModification dm = modification as DefaultModification;
                        if (belowLine &&
                            dm != null &&
                            dm.ModificationType == DefaultModificationType.Location &&
                            Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
                        {
                            // Adds the move delta only when the line is in the context, the
                            // modification is a location change and the line's transform allows
                            // moving. For example, a delta of (5, 0) shifts an unconnected end 5
                            // mm to the right.
                            globalLocation += dm.Delta;
                        }

                        locs.Add(globalLocation);
                    }
                }
                else
                {
                    Point globalLocation = CalculateGlobalLocation(edge.Location.AsMm, modification);
                    DefaultModification dm = modification as DefaultModification;
                    if (belowLine &&
                        dm != null &&
                        dm.ModificationType == DefaultModificationType.Location &&
                        Element.Transform.IsTransformEnabled(AllowedTransformation.Location))
                    {
                        globalLocation += dm.Delta;
                    }
                    locs.Add(globalLocation);
                }
            }

            Pen pen = ModificationPreviewPen.Clone();
            pen.Thickness /= zoom;
            // Locations are already global, so unlike PreviewLinePointModification no transform is
            // pushed.
            dc.DrawGeometry(null, pen, WpfTools.CreatePolygonGeometry(false, true, locs));
        }

        /// <summary>
        /// Maps an element-local point to global coordinates as it would be after the parent's
        /// pending modification, or at its current place if there is no parent or the parent
        /// reports no modified matrix.
        /// </summary>
        private Point CalculateGlobalLocation(Point pt, Modification modification)
        {
            Point? resultLoc = null;
            if (modification != null && Line.Parent != null)
            {
                // Item1 of the result is used as the parent's modified local-to-global matrix;
                // null means the parent is not affected.
                var modElement = Line.Parent.ModificationHelper.CalculateModifiedGlobalMatrix(modification);
                if (modElement != null)
                {
                    // Our parent data structures.
                    UnitPoint loc = new UnitPoint(pt);
                    // Line --> Global
                    loc = Line.Element2Global(loc);
                    // Global --> Parent
                    loc = Line.Parent.Global2Element(loc);
                    // Parent --> Changed Globals from Parent
                    resultLoc = modElement.Item1.Transform(loc.AsMm);
                }
            }

            if (resultLoc == null)
            {
                // Fallback: the current global location without any modification.
                resultLoc = Line.Element2Global(new UnitPoint(pt)).AsMm;
            }

            return (Point) resultLoc;
        }

        /// <summary>
        /// Checks for joints and returns the delta vector relative to the current modification point location based on
        /// the new edge location and the current modification delta.
        /// </summary>
        private Vector SnapEdge(LineModificationPoint point, LineModification mod, bool snapToGrid)
        {
            // Returns the appropriate global point location:
            // The location at the position of the mouse is
            // point.Location + (Vector) mod.EdgeLocationDelta
            const double radius = 2.0;

            // Base location snapping (only mouse position location is important):
            UnitPoint pt = new UnitPoint(mod.EdgeLocationDelta);

            if (snapToGrid)
            {
                // Complex snap logic:
                UnitPoint loc = point.Location + new UnitPoint(mod.EdgeLocationDelta);

                // Collect all potential edges:
                Edge currentEdge = point.Line.Edges[point.EdgeIndex];
                // The dragged edge is left out so it cannot snap to its own old location.
                List<Edge> edges = new List<Edge>(point.Line.Edges.Where(edge => edge != currentEdge));
                Edge prevEdge = point.EdgeIndex - 1 >= 0 ? point.Line.Edges[point.EdgeIndex - 1] : null;
                Edge nextEdge = point.EdgeIndex + 1 < point.Line.Edges.Count ? point.Line.Edges[point.EdgeIndex + 1] : null;


                var pts = new List<UnitPoint>();

                // Calculate rotational snapping (this is equal to the platform snapping):
                var vectors = new List<Vector>();
                // Four direction axes: vertical, horizontal and the two diagonals.
                vectors.Add(new Vector(0.0, 1.0));
                vectors.Add(new Vector(1.0, 0.0));
                vectors.Add(new Vector(1.0, 1.0));
                vectors.Add(new Vector(1.0, -1.0));

                // Calculate fixed edge snapping:

                bool foundEdge = false;
                // First candidates: every other edge of the same line, so dragged edges can land
                // exactly on existing ones.
                foreach (Edge e in edges)
                {
                    pts.Add(e.Location);
                }

                // If we are going to calculate further rotational angles we need
                // to check there if the previous and the next edge exist.
                if (prevEdge != null && nextEdge != null)
                {
                    // Calculate snapping by rotation angles:
                    // Just snap by an exact calculated projection vector.
                    foreach (Vector v1 in vectors)
                    {
                        foreach (Vector v2 in vectors)
                        {
                            Point intersection;
                            if (GlobalsMathHelper.IntersectionPoint_Line_Line(prevEdge.Location.AsMm, v1, nextEdge.Location.AsMm, v2, out intersection))
                            {
                                pts.Add(new UnitPoint(intersection));
                            }
                        }
                    }
                }

                // Find the closest edge point for our calculated sr points.
                double minDist = Double.MaxValue;
                // Picks the candidate closest to the cursor within the radius. Continuing the
                // example, another edge at (15,10) is 0.5 away, so the delta becomes (15,10) -
                // (10,10) = (5,0).
                foreach (UnitPoint lPt in pts)
                {
                    double d = (lPt.AsMm - loc.AsMm).Length;
                    if (d.IsLessThan(radius) && d.IsLessThan(minDist))
                    {
                        minDist = d;
                        // The result stays a delta relative to the edge's current location, which
                        // is what callers add to edge.Location.
                        pt = lPt - point.Location;
                        foundEdge = true;
                    }
                }

                // foundEdge is only set by the candidate loop above, so a hit there always wins
                // over axis projection.
                if (!foundEdge)
                {
                    // No edge was found, so we can try to snap by projecting 
                    // the mouse point onto the rotational axis of prevEdge and nextEdge.

                    minDist = Double.MaxValue;
                    // Falls back to projecting the cursor onto each axis through each existing
                    // neighbour. This keeps a segment vertical, horizontal or diagonal when the
                    // cursor is within the radius of such an axis.
                    foreach (Edge e in new[] {prevEdge, nextEdge}.Where(edge => edge != null))
                    {
                        // Only snap to rotation angles if current angle is near one of the specified rotational angles:
                        foreach (Vector v in vectors)
                        {
                            Point projection = GlobalsMathHelper.ProjectionLocationPoint(e.Location.AsMm, v, loc.AsMm);
                            double d = (projection - loc.AsMm).Length;
                            if (d.IsLessThan(radius) && d.IsLessThan(minDist))
                            {
                                minDist = d;
                                pt = new UnitPoint(projection) - point.Location;
                            }
                        }
                    }
                }
            }

            return (Vector) pt.AsMm;
        }

        /// <summary>
        /// Performs an element modification.
        /// </summary>
        /// <param name="modification">Modification. Can be null, in which case nothing happens.</param>
        /// <param name="snapToGrid">True if magnetic snap to grid is enabled, otherwise false.</param>
        public override void PerformModification(Modification modification, bool snapToGrid)
        {
            // A pinned line ignores every modification, including label and move changes.
            if (Line.Pinned)
            {
                return;
            }

            if (modification is LineModification)
            {
                var mod = (LineModification) modification;
                // Plain cast; the range check below guards against an index that no longer fits
                // the current edge list.
                var ptModifiedAlready = (LineModificationPoint) mod.ModificationPoint;
                // Compares IDs instead of references, and skips the change when the handle's edge
                // index is out of range.
                if (mod.Source.ID == Line.ID && ptModifiedAlready != null && ptModifiedAlready.EdgeIndex >= 0 && ptModifiedAlready.EdgeIndex < Line.Edges.Count)
                {
                    Edge edge1 = Line.Edges[ptModifiedAlready.EdgeIndex];
                    // Only the first connected element that provides selritra info is considered; any
                    // change to the connection of that element clears SelritraLineDataName below.
                    Element selritraElement = Line.GetConnectedElements().Where(e => e is ISelritraInfoProvider).FirstOrDefault();

                    if (mod.IsConnected)
                    {
                        // If the connection point represents an element which may insert other elements then
                        // we can't optimize the connection points because this would delete the connection to this
                        // target element.
                        mod.ConnectionPoint.TargetElement.CanOptimizeConnectionPoint = false;
                        Group parentGroup = ElementFinder.GetParentGroup(mod.ConnectionPoint.TargetElement, true);
                        if (parentGroup != null)
                        {
                            parentGroup.CanOptimizeConnectionPoint = false;
                        }

                        // Connecting to another line merges it into this one; connecting to any
                        // other element only attaches the edge.
                        var connectedLine = mod.ConnectionPoint.TargetElement as LineElement;
                        // We are done when users abort connecting this line to any line
                        if (connectedLine != null)
                        {
                            // We cannot connect to ourselves
                            if (connectedLine != Line)
                            {
                                // When the edge is connected to a line with LineConnectionPoint wihle this line is empty
                                // then we need to insert edges from connectedline
                                var lineConnectionPoint = mod.ConnectionPoint.ConnectionPoint as LineConnectionPoint;
                                if (lineConnectionPoint != null)
                                {

                                    // Order of the merged edges, for connected edges A,B,C. From a
                                    // start point: a dragged start edge gets C,B,A prepended, and
                                    // a dragged end edge gets A,B,C appended. Otherwise the loops
                                    // run backwards: a start edge gets A,B,C prepended, and an end
                                    // edge gets C,B,A appended.
                                    if (lineConnectionPoint.EdgeType == EdgeType.Start)
                                    {
                                        if (edge1.Type == EdgeType.Start)
                                        {
                                            // Insert edges of the sourceLine in reverse order at the beginning
                                            for (int i = 0; i < connectedLine.Edges.Count; i++)
                                            {
                                                // Each inserted point is converted from the other
                                                // line's local space through global into this line's
                                                // local space, so its position on the page stays the
                                                // same.
                                                Line.Edges.Insert(0, 
                                                    new Edge(
                                                        Line.Global2Element(connectedLine.Element2Global(connectedLine.Edges[i].Location))));
                                            }
                                        }
                                        else if (edge1.Type == EdgeType.End)
                                        {
                                            // Insert edges of the sourceLine in reverse order at the end
                                            for (int i = 0; i < connectedLine.Edges.Count; i++)
                                            {
                                                Line.Edges.Add(
                                                    new Edge(
                                                        Line.Global2Element(connectedLine.Element2Global(connectedLine.Edges[i].Location))));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (edge1.Type == EdgeType.Start)
                                        {
                                            // Insert edges of the sourceLine in reverse order at the beginning
                                            for (int i = (connectedLine.Edges.Count - 1); i >= 0 ; i--)
                                            {
                                                Line.Edges.Insert(0, 
                                                    new Edge(
                                                        Line.Global2Element(connectedLine.Element2Global(connectedLine.Edges[i].Location))));
                                            }
                                        }
                                        else if (edge1.Type == EdgeType.End)
                                        {
                                            // Insert edges of the sourceLine in reverse order at the end
                                            for (int i = (connectedLine.Edges.Count - 1) ; i >= 0; i--)
                                            {
                                                Line.Edges.Add(
                                                    new Edge(
                                                        Line.Global2Element(connectedLine.Element2Global(connectedLine.Edges[i].Location))));
                                            }
                                        }
                                    }
                                    
                                    // Remove that edge
                                    Line.Edges.Remove(edge1);

                                    // Remove the connected (empty) line
                                    connectedLine.ParentContainer.Children.Remove(connectedLine);

                                }
                            }
                        }
                        else
                        {
                            edge1.Connect(mod.ConnectionPoint.TargetElement, mod.ConnectionPoint.ConnectionPoint);
                            if (selritraElement != null && mod.ConnectionPoint.TargetElement == selritraElement)
                            {
                                // Reconnecting to the element that provides selritra info clears
                                // the line's data name.
                                Line.SelritraLineDataName = DataName.Empty;
                            }
                        }
                    }
                    else
                    {
                        // Check whether we should use selritra connect by a given joint target.
                        if (mod.SelritraPointTargetElement != null && mod.SelritraPoint != null)
                        {
                            // Insert a new selritra connection point at the given element and connect line with point.
                            var pnt = mod.SelritraPointTargetElement.ConnectionPoints.OfType<SelritraConnectionPoint>().Where(pt => pt.CadLocation == mod.SelritraPoint.Value).FirstOrDefault();
                            if (pnt == null)
                            {
                                // A new point gets an ID generated from the target's existing
                                // connection points before it is added.
                                pnt = new SelritraConnectionPoint((Point3D) mod.SelritraPoint, ConnectionPointCollection.GenerateID(mod.SelritraPointTargetElement.ConnectionPoints));
                                mod.SelritraPointTargetElement.ConnectionPoints.Add(pnt);
                            }

                            edge1.Connect(mod.SelritraPointTargetElement, pnt);
                            if (selritraElement != null && mod.SelritraPointTargetElement == selritraElement)
                            {
                                Line.SelritraLineDataName = DataName.Empty;
                            }
                            // Returns early, so OptimizeConnectionPoints is not called for a
                            // selritra connection.
                            return;
                        }

                        // Same snapped delta as the preview, so the committed edge lands where it
                        // was shown.
                        Vector pt = SnapEdge(ptModifiedAlready, mod, snapToGrid);
                        // A free drag always detaches the edge from whatever it was connected to.
                        edge1.Disconnect();
                        edge1.Location = new UnitPoint(edge1.Location.AsMm + pt);
                        // Runs after the move, so connection points are optimised against the new
                        // geometry.
                        Line.OptimizeConnectionPoints();
                        // Moving either end of the line while a selritra element is attached
                        // clears the data name; moving an inner edge keeps it.
                        if (selritraElement != null && (edge1.Type == EdgeType.Start || edge1.Type == EdgeType.End))
                        {
                            Line.SelritraLineDataName = DataName.Empty;
                        }
                    }
                }
            }
            else if (modification is LineTextModification)
            {
                // Only the anchor moves; how the anchor maps to a segment is left to the text
                // element.
                Line.Text.Anchor += ((LineTextModification) modification).AnchorDelta;
            }
            else if (modification != null && modification.Source is LineLabelElement)
            {
                Line.Text.ModificationHelper.PerformModification(modification, snapToGrid);
            }
            else if (modification is DefaultModification)
            {
                DefaultModification dm = (DefaultModification) modification;

                if (dm.ModificationType == DefaultModificationType.Location)
                {
                    // A whole-line move shifts only the transform location. Edge locations stay
                    // local, which is why PreviewLineModification maps them through the moved
                    // transform.
                    Line.Transform.Location = new UnitPoint(Line.Transform.Location.AsMm + dm.Delta);
                }
            }
        }

        #endregion
    }
}
