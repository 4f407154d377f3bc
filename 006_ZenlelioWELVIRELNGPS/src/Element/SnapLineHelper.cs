/*
 * Finds the snap lines a dragged element should lock to, and draws guides for them. SnapToSnapLine
 * gathers candidate lines from the element's container and siblings through
 * FindTargetSnapLinesFor. It pairs each candidate with the element's own lines of equal
 * orientation and category, and GetMinDistance keeps the closest pair within reach for each
 * orientation. A point match decides both axes at once; otherwise vertical and horizontal matches
 * set X and Y independently. DrawSnapLines renders such lines as dashed guides or small circles,
 * with pen width and overshoot divided by zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public static class SnapLineHelper
    {
        /// <summary>
        /// Reach limit in hundredths of a position unit, because distances are multiplied by 100
        /// before comparing. Pairs 2.00 units or more from alignment after the drag delta are
        /// ignored.
        /// </summary>
        private const int MaxSnappingDistance = 200;

        private const double LineThickness = 0.26458333333333334;

        /// <summary>
        /// How far a guide extends past the element bounds and the line's span, divided by zoom
        /// when drawn.
        /// </summary>
        private const double HighlightLinePenOvershoot = 5;

        /// <summary>
        /// Each access creates a new DashStyle. WPF dash lengths are multiples of the pen
        /// thickness, so the dashes scale with the zoom-adjusted pen.
        /// </summary>
        private static DashStyle HighlightLinePenStyle => new DashStyle(new double[] { 5, 3 }, 0);

        public static SnappingResult SnapToSnapLine(
            Element parent, Vector delta, Element[] context, SnapLine[] parentSnapLines)
        {
            // With no lines of its own the element cannot snap, so a result with null X and Y and
            // no lines is returned.
            if (parentSnapLines == null || parentSnapLines.IsEmpty())
            {
                return new SnappingResult();
            }

            var targetSnapLines = FindTargetSnapLinesFor(parent, context);

            // One slot per orientation, starting null. A slot stays null when no pair of that
            // orientation is within reach, and the null checks below rely on that.
            var targetLinesMap = new Dictionary<SnapLineOrientation, TargetSnapLineDistance>(3);
            foreach (var value in Enum.GetValues(typeof(SnapLineOrientation)))
            {
                targetLinesMap.Add((SnapLineOrientation)value, null);
            }

            foreach (var targetSnapLine in targetSnapLines)
            {
                foreach (var sourceSnapLine in parentSnapLines)
                {
                    // Only lines with the same orientation and the same category are compared; the
                    // category check is ordinal, and two null categories count as equal.
                    if (sourceSnapLine.Orientation == targetSnapLine.Orientation &&
                        string.Equals(sourceSnapLine.Category, targetSnapLine.Category))
                    {
                        targetLinesMap[sourceSnapLine.Orientation] =
                            GetMinDistance(targetLinesMap[sourceSnapLine.Orientation],
                                sourceSnapLine, targetSnapLine, delta);
                    }
                }
            }

            // A point match wins over line matches and supplies both offsets, reported with only
            // its own line.
            if (targetLinesMap[SnapLineOrientation.None] != null)
            {
                return new SnappingResult(
                    targetLinesMap[SnapLineOrientation.None].DistanceX,
                    targetLinesMap[SnapLineOrientation.None].DistanceY,
                    new[] { targetLinesMap[SnapLineOrientation.None].SnapLine });
            }

            // Without a point match each axis snaps on its own: X comes from the best vertical
            // line and Y from the best horizontal line. Either stays null when nothing is in
            // reach.
            double? x = null, y = null;
            var snapLineList = new List<SnapLine>();
            if (targetLinesMap[SnapLineOrientation.Vertical] != null)
            {
                x = targetLinesMap[SnapLineOrientation.Vertical].DistanceX;
                snapLineList.Add(targetLinesMap[SnapLineOrientation.Vertical].SnapLine);
            }

            if (targetLinesMap[SnapLineOrientation.Horizontal] != null)
            {
                y = targetLinesMap[SnapLineOrientation.Horizontal].DistanceY;
                snapLineList.Add(targetLinesMap[SnapLineOrientation.Horizontal].SnapLine);
            }

            return new SnappingResult(x, y, snapLineList.ToArray());
        }

        private static IEnumerable<SnapLine> FindTargetSnapLinesFor(Element parent, Element[] elementsToIgnore)
        {
            // An element without a container has no siblings to snap to.
            if (parent.ParentContainer == null)
            {
                return Enumerable.Empty<SnapLine>();
            }

            // Starts with the container's own lines. The HashSet collapses lines that compare
            // equal when several sources provide them.
            var result = new HashSet<SnapLine>(parent.ParentContainer.ModificationHelper.SnapLines);

            // A null ignore list is treated as empty, so the Contains checks below work.
            elementsToIgnore = elementsToIgnore ?? new Element[0];

            var parentGroup = parent as Group;
            var parentIsChildOfGroup = parent.Parent is Group;
            var parentType = parent.GetType();

            foreach (var elem in parent.ParentContainer.Children)
            {
                var elementType = elem.GetType();
                // A sibling is used if it is neither the element itself nor in the ignore list. It
                // must also have the same runtime type, or neither side may restrict snapping to
                // its own type. Example: if the dragged element has SnapToSameTypeOnly, only
                // siblings of exactly its type qualify.
                if (!elem.Equals(parent) && !elementsToIgnore.Contains(elem) &&
                    (elementType == parentType ||
                     (parent.ModificationHelper.SnapPolicy != SnapLinePolicy.SnapToSameTypeOnly &&
                      elem.ModificationHelper.SnapPolicy != SnapLinePolicy.SnapToSameTypeOnly)))
                {
                    result.UnionWith(elem.ModificationHelper.SnapLines);

                    // Nested groups are searched only when the dragged element itself sits in a
                    // group; otherwise the sibling's own lines are all that is added.
                    if (!parentIsChildOfGroup)
                    {
                        continue;
                    }

                    if (elem is Group groupElem)
                    {
                        // Child groups of a sibling group are added when the dragged element is
                        // not a group, or when both groups share a category (compared
                        // case-insensitively). Only Group children are taken, leaving out the
                        // dragged element and ignored ones.
                        if (parentGroup == null ||
                            string.Equals(groupElem.Category, parentGroup.Category,
                                StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (var child in groupElem.Children.OfType<Group>())
                            {
                                if (!Equals(child, parent) && !elementsToIgnore.Contains(child))
                                {
                                    result.UnionWith(child.ModificationHelper.SnapLines);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Best candidate so far for one orientation: its distance in hundredths, the target line,
        /// and the X and Y offsets that align the two lines.
        /// </summary>
        private class TargetSnapLineDistance
        {
            public int MinDistance { get; private set; }
            public SnapLine SnapLine { get; private set; }
            public double DistanceX { get; private set; }
            public double DistanceY { get; private set; }

            public static TargetSnapLineDistance Create(
                int minDistance,
                SnapLine snapLine,
                double distanceX,
                double distanceY)
            {
                return new TargetSnapLineDistance
                {
                    MinDistance = minDistance,
                    SnapLine = snapLine,
                    DistanceX = distanceX,
                    DistanceY = distanceY
                };
            }
        }

        /// <summary>
        /// Returns a new candidate only when this pair is within MaxSnappingDistance and strictly
        /// closer than currentMinDist. Otherwise currentMinDist comes back unchanged, so on a tie
        /// the pair found first is kept.
        /// </summary>
        private static TargetSnapLineDistance GetMinDistance(
            TargetSnapLineDistance currentMinDist,
            SnapLine parentLine,
            SnapLine targetLine,
            Vector delta)
        {
            var orientation = parentLine.Orientation;
            switch (orientation)
            {
                case SnapLineOrientation.Vertical:
                    // Example: target X 50, source X 40 and drag delta X 9.5 give xDif 10 and
                    // xDist (int)(0.5*100)=50, which is under 200. The candidate then reports 10,
                    // the full offset that aligns both lines, not the remaining 0.5.
                    var xDif = targetLine.Position.X - parentLine.Position.X;
                    // The int cast truncates, so gaps below 0.01 count as 0 and compare equal.
                    var xDist = (int)(Math.Abs(xDif - delta.X) * 100);
                    if (xDist < MaxSnappingDistance)
                    {
                        if (currentMinDist == null || xDist < currentMinDist.MinDistance)
                        {
                            return TargetSnapLineDistance.Create(xDist, targetLine, xDif, 0.0);
                        }
                    }
                    break;

                case SnapLineOrientation.Horizontal:
                {
                    var yDif = targetLine.Position.Y - parentLine.Position.Y;
                    var yDist = (int) (Math.Abs(yDif - delta.Y) * 100);
                    if (yDist < MaxSnappingDistance)
                    {
                        if (currentMinDist == null || yDist < currentMinDist.MinDistance)
                        {
                            return TargetSnapLineDistance.Create(yDist, targetLine, 0.0, yDif);
                        }
                    }

                    break;
                }
                case SnapLineOrientation.None:
                    var xDif2 = targetLine.Position.X - parentLine.Position.X;
                    var yDif2 = targetLine.Position.Y - parentLine.Position.Y;
                    // Point lines measure the Euclidean distance of both gaps in hundredths. For
                    // example, gaps of 0.3 and 0.4 give 50, which is within reach.
                    var pointDist = (int)new Vector(Math.Abs(xDif2 - delta.X) * 100, Math.Abs(yDif2 - delta.Y) * 100).Length;
                    if (pointDist < MaxSnappingDistance)
                    {
                        if (currentMinDist == null || pointDist < currentMinDist.MinDistance)
                        {
                            return TargetSnapLineDistance.Create(pointDist, targetLine, xDif2, yDif2);
                        }
                    }

                    break;
            }

            return currentMinDist;
        }

        public static void DrawSnapLines(
            SnapLine[] targetSnapLines,
            DrawingContext dc,
            double zoom,
            Rect bounds)
        {
            if(targetSnapLines == null)
            {
                return;
            }

            // Both values shrink as zoom grows; at zoom 2 the overshoot is 2.5 instead of 5.
            var penWidth = LineThickness / zoom;
            var overshoot = HighlightLinePenOvershoot / zoom;

            foreach (var snapLine in targetSnapLines)
            {
                var orientation = snapLine.Orientation;
                switch (orientation)
                {
                    case SnapLineOrientation.Vertical:
                        var verticalHighlightLinePen = new Pen(new SolidColorBrush(snapLine.Color), penWidth)
                        {
                            DashStyle = HighlightLinePenStyle
                        };
                        verticalHighlightLinePen.Freeze();
                    
                        // The guideline sits half a pen width left of the line, so WPF snaps the
                        // thin vertical guide to device pixels.
                        dc.PushGuidelineSet(new GuidelineSet(new double[] { snapLine.Position.X - (penWidth / 2) }, new double[0]));
                        // The guide spans whichever reaches further, the element bounds or
                        // Position.Y adjusted by Offset, plus the overshoot at each end.
                        var verticalUpper = Math.Min(bounds.Top, snapLine.Position.Y + snapLine.Offset) - overshoot;
                        var verticalLower = Math.Max(bounds.Bottom, snapLine.Position.Y - snapLine.Offset) + overshoot;
                        dc.DrawLine(verticalHighlightLinePen,
                            new Point(snapLine.Position.X, verticalUpper),
                            new Point(snapLine.Position.X, verticalLower));
                        dc.Pop();
                        break;

                    case SnapLineOrientation.Horizontal:
                        var horizontalHighlightLinePen = new Pen(new SolidColorBrush(snapLine.Color), penWidth)
                        {
                            DashStyle = HighlightLinePenStyle
                        };
                        horizontalHighlightLinePen.Freeze();

                        // For horizontal guides the guideline sits half a pen width below
                        // Position.Y.
                        dc.PushGuidelineSet(new GuidelineSet(new double[0], new double[] { snapLine.Position.Y + (penWidth / 2) }));

                        var horizontalLeft = Math.Min(snapLine.Position.X + snapLine.Offset, bounds.Left) - overshoot;
                        var horizontalRight = Math.Max(snapLine.Position.X - snapLine.Offset, bounds.Right) + overshoot;
                        dc.DrawLine(horizontalHighlightLinePen,
                            new Point(horizontalLeft, snapLine.Position.Y), new Point(horizontalRight, snapLine.Position.Y));
                        dc.Pop();
                        break;

                    case SnapLineOrientation.None:
                        // Point snap lines are shown as a circle of radius 2/zoom, drawn with
                        // double the pen width.
                        var highlightLinePen = new Pen(new SolidColorBrush(snapLine.Color), 2 * penWidth);
                        highlightLinePen.Freeze();

                        dc.DrawEllipse(null, highlightLinePen, snapLine.Position, 2 / zoom, 2 / zoom);
                        break;
                }
            }
        }

    }
}
