/*
 * Draws an element's connections as a modification point. When a connection array is given, each
 * connected element that has a parent is outlined and translucently filled in a color from the
 * scheme, and labeled with the connection's reference. In that case the base drawing and path are
 * replaced by these highlights and an empty geometry. Without connections, drawing and path fall
 * back to the base class.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
    /// <summary>
    /// Modification point for handling element connections
    /// </summary>
    public class ConnectedElementModificationPoint : ModificationPoint
    {
        private readonly Color[] _ColorScheme;

        private static readonly FontStyle DefaultFontStyle = new FontStyle(SystemColors.GrayTextBrush, new Typeface(new FontFamily("Arial"), System.Windows.FontStyles.Italic, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal), 10);

        /// <summary>
        /// Modification point for element connections
        /// </summary>
        /// <param name="colorScheme">Colors, that one or more connected element can have.</param>
        public ConnectedElementModificationPoint(IConnectedElementsProvider element, ElementConnection[] elementConnections, Color[] colorScheme = null)
            : base((Element)element)
        {
            ElementConnections = elementConnections;
            // A null scheme becomes a one-color array, so every connection then gets that single
            // color.
            _ColorScheme = colorScheme ?? new Color[] { Color.FromRgb(0, 124, 32) };
        }

        /// <summary>
        /// Gets element connections
        /// </summary>
        public ElementConnection[] ElementConnections { get; }

        /// <inheritdoc />
        public override UnitPoint Location
        {
            get
            {
                return UnitPoint.Zero;
            }
        }

        /// <inheritdoc />
        public override void Draw(DrawingContext dc, Boolean highlight, Double zoom)
        {
            if (ElementConnections != null)
            {
                HighlightConnectedElements(dc, zoom);
                return;
            }

            base.Draw(dc, highlight, zoom);
        }

        private void HighlightConnectedElements(DrawingContext dc, Double zoom)
        {
            // The index starts at 1, so with a three-color scheme the connections get colors 1, 2,
            // 0, 1, … of the scheme; a one-color scheme always yields index 0.
            int colorIndex = 1;
            foreach (ElementConnection connection in ElementConnections)
            {
                Color colorToUse = this._ColorScheme[colorIndex++ % this._ColorScheme.Length];
                String nameToDisplay = connection.Reference;
                // Dividing the width by the zoom keeps the outline equally thick on screen at any
                // zoom. Freezing makes the pen and brush read-only.
                var pen = new Pen(new SolidColorBrush(colorToUse), 0.26458333333333334 / zoom);
                pen.Freeze();
                var brush = new SolidColorBrush(colorToUse) { Opacity = 0.2 };
                brush.Freeze();

                foreach (Element elem in connection.Elements.Where(elem => elem.Parent != null))
                {
                    // The inverse of this element's global transform undoes the transform the
                    // context draws under. The connected element's own global transform is then
                    // pushed, so its path and label land where that element sits. Elements whose
                    // transform can't be inverted are skipped. The two Pops after the label undo
                    // both transforms in reverse order.
                    Matrix inverse = this.Element.GlobalRenderTransform.Value;
                    if (inverse.HasInverse)
                    {
                        inverse.Invert();
                        dc.PushTransform(new MatrixTransform(inverse));

                        dc.PushTransform(elem.GlobalRenderTransform);
                        var path = elem.ElementPath;

                        // Guidelines on the path bounds, shifted by half the pen width, snap the
                        // outline edges to device pixels; this set is popped right after the
                        // geometry is drawn.
                        dc.PushGuidelineSet(new GuidelineSet(
                            new Double[] { path.Bounds.Left + pen.Thickness / 2, path.Bounds.Right + pen.Thickness / 2 },
                            new Double[] { path.Bounds.Top + pen.Thickness / 2, path.Bounds.Bottom + pen.Thickness / 2 }));
                        dc.DrawGeometry(brush, pen, path);
                        dc.Pop();

                        var fontStyle = new FontStyle(colorToUse, DefaultFontStyle);
                        // The label sits at y = -3.5 in the connected element's coordinates, just
                        // above its origin, in the connection's color.
                        dc.DrawText(fontStyle.CreateFormattedText(nameToDisplay), new Point(0, -3.5));

                        dc.Pop();
                        dc.Pop();
                    }
                }
            }
        }

        /// <inheritdoc />
        public override Geometry GetGraphicsPath(Double zoom)
        {
            if (ElementConnections == null)
            {
                return base.GetGraphicsPath(zoom);
            }

            return new GeometryGroup();
        }
    }
}
