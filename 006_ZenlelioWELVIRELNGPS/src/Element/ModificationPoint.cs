/*
 * Provides an abstract grip on an element that the user can hit and drag. A subclass supplies
 * Location, and can also supply a cursor, a snapping mode, snap lines and a grip size. By default
 * the grip is a square centred on Location whose size is divided by zoom, so it keeps the same
 * size on screen at every zoom. Draw and Contains both build on GetGraphicsPath. Hit testing maps
 * the global point into element coordinates first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public abstract class ModificationPoint
    {
        /// <summary>
        /// One shared empty array is returned by every point that has no snap lines, so the
        /// SnapLines getter allocates nothing.
        /// </summary>
        private static readonly SnapLine[] EmptySnapLines = new SnapLine[0];
        public static readonly UnitSize DefaultModifyPointGripSize = new UnitSize(2, 2, PageUnit.Mm);
        /// <summary>
        /// Frozen brushes cannot be changed, and WPF allows them to be shared safely as static
        /// instances.
        /// </summary>
        public static readonly Brush DefaultModificationPointBrush = (Brush)new SolidColorBrush(Color.FromArgb(255, 200, 200, 200)).GetAsFrozen();
        public static readonly Brush HighlightModificationPointBrush = (Brush)new SolidColorBrush(Color.FromArgb(255, 100, 138, 177)).GetAsFrozen();

        protected ModificationPoint(Element element)
            : this(element, Cursors.Arrow)
        {
        }

        protected ModificationPoint(Element element, Cursor cursor)
        {
            Element = element;
            MouseCursor = cursor;
        }

        public Element Element { get; }

        public abstract UnitPoint Location { get; }

        public virtual Cursor MouseCursor { get; }

        public virtual bool Connectable => false;

        public virtual SnappingMode Snapping => SnappingMode.DefaultSnap;

        public virtual SnapLine[] SnapLines => EmptySnapLines;

        public virtual UnitSize ModifyPointGripSize => DefaultModifyPointGripSize;

        public virtual void Draw(DrawingContext dc, bool highlight, double zoom)
        {
            DrawInternal(dc, highlight, false, zoom, HighlightModificationPointBrush, DefaultModificationPointBrush);
        }

        /// <summary>
        /// Shrinks the grip shape about its centre, then draws an optional soft shadow stroke, a
        /// white border stroke and finally the fill. The fill, drawn last, covers the inner half of
        /// the border.
        /// </summary>
        protected void DrawInternal(DrawingContext dc, bool highlight, bool drawOuterShadow, double zoom, Brush highlightBrush, Brush defaultBrush)
        {
            // The clone is a modifiable copy, so setting Transform below never alters the geometry
            // that GetGraphicsPath returned.
            Geometry graphicsPath = GetGraphicsPath(zoom).Clone();
            Rect graphicsBounds = graphicsPath.Bounds;
            // The smaller of the two axis ratios is used, so the shape shrinks evenly. For a 2 mm
            // grip at zoom 1 the scale is (2 − 0.2646) / 2 ≈ 0.868.
            var scale = Math.Min((graphicsBounds.Width - 0.26458333333333334 / zoom) / graphicsBounds.Width, (graphicsBounds.Height - 0.26458333333333334 / zoom) / graphicsBounds.Height);
            graphicsPath.Transform = new ScaleTransform(scale, scale, graphicsBounds.X + graphicsBounds.Width * 0.5, graphicsBounds.Y + graphicsBounds.Height * 0.5);

            // The bounds are read again after scaling, so the guideline edges below match the
            // shape that is actually drawn.
            graphicsBounds = graphicsPath.Bounds;

            Pen borderShadowPen = new Pen(new SolidColorBrush(Color.FromArgb(50, 0, 0, 0)), 1.0583333333333333 / zoom);
            Pen borderPen = new Pen(Brushes.White, 0.26458333333333334 * (drawOuterShadow ? 3 : 2) / zoom);

            // The guideline set snaps the grip's edges to device pixels. The Pop at the end
            // removes it again.
            dc.PushGuidelineSet(new GuidelineSet(new[] { graphicsBounds.Left, graphicsBounds.Right }, new[] { graphicsBounds.Top, graphicsBounds.Bottom }));

            if (drawOuterShadow)
                dc.DrawGeometry(null, borderShadowPen, graphicsPath);
            dc.DrawGeometry(null, borderPen, graphicsPath);
            dc.DrawGeometry(highlight ? highlightBrush : defaultBrush, null, graphicsPath);

            dc.Pop();
        }

        public virtual Geometry GetGraphicsPath(double zoom)
        {
            // The square is centred on Location, with a size of the grip divided by zoom. For
            // example, a 2×2 mm grip at zoom 2 gives a 1×1 mm square from Location − (0.5, 0.5).
            return new RectangleGeometry(new Rect(Location.AsMm - (Vector)ModifyPointGripSize.AsMm / zoom / 2, (Vector)ModifyPointGripSize.AsMm / zoom));
        }

        public virtual bool Contains(UnitPoint point, double zoom)
        {
            if (GetType() == typeof(ModificationPoint))
            {
                Rect fastRectangle = new Rect(Location.AsMm - (Vector)ModifyPointGripSize.AsMm / zoom / 2, (Vector)ModifyPointGripSize.AsMm / zoom);
                return fastRectangle.Contains(Element.Global2Element(point, false).AsMm);
            }
            // Tests against the filled shape with zero tolerance. The point is first converted
            // from global coordinates into the element's own coordinates, the same space in which
            // Location is used here.
            return GetGraphicsPath(zoom).FillContains(Element.Global2Element(point, false).AsMm, 0, ToleranceType.Absolute);
        }
    }
}
