/*
 * Provides an element's rotation grip, drawn as a circle joined by a thin gray line to the top
 * center of the element's local bounds. Location anchors the grip on that top edge.
 * GetDrawingLocation offsets it by RotationPointDistance divided by zoom. Draw, Contains and
 * GetGraphicsPath all build their geometry from these two points. The grip never snaps to the grid
 * and shows its own cursor.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Properties;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class RotatableModificationPoint : ModificationPoint
    {
        private static readonly Brush HighlightRotationModificationPointBrush =
            (Brush)new SolidColorBrush(Color.FromArgb(0xFF, 0x49, 0xab, 0x83)).GetAsFrozen();

        /// <summary>
        /// Gap between the top edge and the circle at zoom 1. Callers divide it by zoom, so at zoom
        /// 2 it is 2.5 mm in page units.
        /// </summary>
        public static UnitSize RotationPointDistance = new UnitSize(0, 5, PageUnit.Mm);

        /// <summary>
        /// Width of the grip's connecting line in millimeters at zoom 1: one pixel at 96 dpi.
        /// </summary>
        private const double LineThickness = 0.26458333333333334;

        /// <summary>
        /// The cursor is built once from an embedded resource stream and shared by every grip.
        /// </summary>
        private static readonly Cursor RotateCursor = new Cursor(new System.IO.MemoryStream(Properties.Resources.RotateElement));

        public RotatableModificationPoint(Element element)
            : base(element)
        {
        }

        public override SnappingMode Snapping => SnappingMode.NeverSnapToGrid;

        public override UnitPoint Location
        {
            get
            {
                var bounds = Element.GetBounds(BoundsReference.Local);
                return new UnitPoint(bounds.Left + (bounds.Size.Width * 0.5), bounds.Top, PageUnit.Mm);
            }
        }

        public override Cursor MouseCursor => RotateCursor;

        /// <summary>
        /// Get location to draw or hit the circle
        /// </summary>
        public UnitPoint GetDrawingLocation(double zoom)
        {
            return Location - (UnitPoint)RotationPointDistance / zoom;
        }

        public override void Draw(DrawingContext dc, bool highlight, double zoom)
        {
            var highlightLinePen = new Pen(Brushes.Gray, LineThickness / zoom);
            highlightLinePen.Freeze();

            // Half the pen thickness. The guideline at X minus this offset lets WPF align the
            // vertical connecting line to device pixels.
            var offset = highlightLinePen.Thickness / 2;

            dc.PushGuidelineSet(new GuidelineSet(new double[] { Location.AsMm.X - offset }, new double[0]));
            dc.DrawLine(highlightLinePen, Location.AsMm, GetDrawingLocation(zoom).AsMm);
            dc.Pop();

            DrawInternal(dc, highlight, true, zoom, HighlightRotationModificationPointBrush,
                DefaultModificationPointBrush);
        }

        public override bool Contains(UnitPoint point, double zoom)
        {
            // The hit area is a square of ModifyPointGripSize/zoom centred on GetDrawingLocation,
            // so clicks in its corners also count, although GetGraphicsPath returns an ellipse.
            var location = new Rect(Location.AsMm - (((Vector)RotationPointDistance.AsMm + ((Vector)ModifyPointGripSize.AsMm / 2)) / zoom),
                (Vector)ModifyPointGripSize.AsMm / zoom);

            // The incoming point is global, while Location comes from local bounds, so the point
            // is converted into element coordinates before the test.
            var localPoint = Element.Global2Element(point, false);

            return location.Contains(localPoint.AsMm);
        }

        public override Geometry GetGraphicsPath(double zoom)
        {
            var size = (UnitPoint)ModifyPointGripSize / zoom;
            var location = GetDrawingLocation(zoom) - (size / 2);

            return new EllipseGeometry(new Rect(location.AsMm, (Vector)size.AsMm));
        }
    }
}
