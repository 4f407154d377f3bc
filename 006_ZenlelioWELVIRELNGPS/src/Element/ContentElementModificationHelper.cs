/*
 * Lets a page's content area be dragged in the designer to change the page's header and footer
 * heights. The helper offers four corner handles. Each handle keeps only the vertical part of a
 * size drag, and PreviewModification and PerformModification both rebuild the dragged bounds from
 * that delta. Top handles then set Header.Height and bottom handles set Page.Footer.Height. Each
 * result is clamped so that at least MinElementSize of content stays. Snap lines come from the
 * element bounds and, when the page's report has margins, from the margin edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    public class ContentElementModificationHelper : ModificationHelper
    {
        /// <summary>
        /// Handle tied to a ContentElement. It reports its own positions, draws guide lines across
        /// the content area and turns a drag into a purely vertical SimpleModification.
        /// </summary>
        internal class ContentModificationPoint : DefaultModificationPoint
        {
            /// <summary>
            /// Element whose global render transform is undone before drawing; the helper passes
            /// the content element itself here.
            /// </summary>
            private PagePart _OriginalElement;

            public ContentModificationPoint(PagePart originalElement, ContentElement content, DefaultModificationPointType type) : base(content, type)
            {
                _OriginalElement = originalElement;
            }

            public override UnitPoint Location
            {
                get
                {
                    // Positions are in the element's own size: Top and Bottom sit at half its
                    // width, while the corners are inset 5 mm from the left and right edges. For a
                    // 180 mm wide element, TopRight is at (175 mm, 0).
                    switch (Type)
                    {
                        case DefaultModificationPointType.Top:
                            return new UnitPoint(Element.Transform.Size.Width / 2, UnitValue.Zero);
                        case DefaultModificationPointType.Bottom:
                            return new UnitPoint(Element.Transform.Size.Width / 2, Element.Transform.Size.Height);
                        case DefaultModificationPointType.TopLeft:
                            return new UnitPoint(new UnitValue(5, PageUnit.Mm, false), UnitValue.Zero);
                        case DefaultModificationPointType.TopRight:
                            return new UnitPoint(Element.Transform.Size.Width - new UnitValue(5, PageUnit.Mm, false), UnitValue.Zero);
                        case DefaultModificationPointType.BottomLeft:
                            return new UnitPoint(new UnitValue(5, PageUnit.Mm, false), Element.Transform.Size.Height);
                        case DefaultModificationPointType.BottomRight:
                            return new UnitPoint(Element.Transform.Size.Width - new UnitValue(5, PageUnit.Mm, false), Element.Transform.Size.Height);
                        default:
                            return UnitPoint.Zero;
                    }
                }
            }

            public override Cursor MouseCursor
            {
                // Vertical resize cursor, because these handles only move the top or bottom edge.
                get { return Cursors.SizeNS; }
            }

            public override Modification CreateModification(Vector newLocation, Element[] context)
            {
                var locationDelta = new Vector();
                var sizeDelta = new Vector();

                var defaultModification = base.CreateModification(newLocation, context) as DefaultModification;
                // Drags that the base does not classify as a size change leave both deltas zero.
                if (defaultModification != null && defaultModification.ModificationType == DefaultModificationType.Size)
                {
                    var defaultModificationPoint = defaultModification.ModificationPoint as DefaultModificationPoint;
                    if (defaultModificationPoint != null)
                    {
                        var sizeModification = defaultModificationPoint.CalculateSizeModification(defaultModification.Delta, context);
                        // Horizontal components are dropped; for example, a size change of (12,
                        // −8) becomes a location delta with X = 0 and a size delta of (0, −8).
                        locationDelta = new Vector(0, sizeModification.LocationDelta.Y);
                        sizeDelta = new Vector(0, sizeModification.SizeDelta.Y);
                    }
                }

                return new SimpleModification(this, context, locationDelta, sizeDelta);
            }

            public override void Draw(DrawingContext dc, bool highlight, double zoom)
            {
                // Inverting the original element's global transform and then applying the page
                // content's global transform draws in the content's coordinate space. Both pushes
                // are popped at the end.
                var matrix = _OriginalElement.GlobalRenderTransform.Value;
                matrix.Invert();
                dc.PushTransform(new MatrixTransform(matrix));
                dc.PushTransform(Element.Page.Content.GlobalRenderTransform);

                // The four handles share one element, so drawing the lines only for TopLeft keeps
                // them from being drawn four times.
                if (Type == DefaultModificationPointType.TopLeft)
                {
                    // 25.4 / 96 is one device-independent pixel in millimetres; at zoom 1 this pen
                    // is about 0.13 mm, i.e. half a pixel, and it stays half a pixel at any zoom.
                    var pen = new Pen(Brushes.RoyalBlue, 0.5 * 25.4 / 96 / zoom);
                    var content = Element.GetBounds(BoundsReference.Local);
                    // The guideline offsets of half the pen thickness let WPF snap the horizontal
                    // lines to whole pixels.
                    dc.PushGuidelineSet(new GuidelineSet(null, new double[] { content.Top + pen.Thickness / 2, content.Bottom + pen.Thickness / 2 }));
                    dc.DrawLine(pen, new Point(content.Left, content.Top), new Point(content.Right, content.Top));
                    dc.DrawLine(pen, new Point(content.Left, content.Bottom), new Point(content.Right, content.Bottom));
                    dc.Pop();
                }
                base.Draw(dc, highlight, zoom);

                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// Created on first read of ModificationPoints and reused afterwards.
        /// </summary>
        private List<ModificationPoint> _ModificationPoints;

        public ContentElementModificationHelper(ContentElement content) : base(content)
        {

        }

        /// <summary>
        /// The constructor only accepts a ContentElement, so this cast holds.
        /// </summary>
        protected ContentElement Content => (ContentElement)Element;

        /// <summary>
        /// Returns a collection of all snap lines of this modification helpers element.
        /// </summary>
        public override SnapLine[] SnapLines
        {
            get
            {
                // 8 is the capacity for the four bounds lines plus the four margin lines.
                List<SnapLine> result = new List<SnapLine>(8);
                Rect bounds = Element.GetBounds(BoundsReference.Global);

                result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, bounds));
                result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, bounds));
                result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, bounds));
                result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, bounds));

                // Margin lines are added only when the page belongs to a report with non-empty
                // margins.
                if (Element.Page?.Report != null && !Element.Page.Report.Margins.IsEmpty)
                {
                    Rect portraitPaperSize = new Rect(Element.Page.PaperSize.AsMm);
                    // Margin lines span the paper. For 210 × 297 mm paper with 20 mm top and 15 mm
                    // bottom margins, the top line is at y = 20 and the bottom line at y = 282,
                    // each 210 mm long.
                    result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, new Point(0, Element.Page.Report.Margins.Top.AsMm), portraitPaperSize.Width));
                    result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, new Point(0, portraitPaperSize.Height - Element.Page.Report.Margins.Bottom.AsMm), portraitPaperSize.Width));
                    result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, new Point(Element.Page.Report.Margins.Left.AsMm, 0), portraitPaperSize.Height));
                    result.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, new Point(portraitPaperSize.Width - Element.Page.Report.Margins.Right.AsMm, 0), portraitPaperSize.Height));
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Returns a collection of all modification points of this modification helpers element.
        /// </summary>
        public override IEnumerable<ModificationPoint> ModificationPoints
        {
            get
            {
                // Only the four corner types are created, even though the top and bottom checks
                // also accept Top and Bottom.
                return _ModificationPoints ??=
                new List<ModificationPoint>
                {
                        new ContentModificationPoint(Content, Content, DefaultModificationPointType.TopLeft),
                        new ContentModificationPoint(Content, Content, DefaultModificationPointType.TopRight),
                        new ContentModificationPoint(Content, Content, DefaultModificationPointType.BottomLeft),
                        new ContentModificationPoint(Content, Content, DefaultModificationPointType.BottomRight),
                };
            }
        }

        /// <summary>
        /// If <c>true</c> the modification helper will draw a rectangle around the elements bounds.
        /// </summary>
        public override bool BoundingRectVisible => false;

        /// <summary>
        /// Returns information about the type of a modification, e.g. is the modification a small change, where the only the marked element is affected
        /// or is it a bigger change, where a whole report has to be redrawn.
        /// Use this information to optimize application responsivness.
        /// </summary>
        /// <param name="modification">The modification for which the UndoRedoHint is requested.</param>
        public override UndoRedoHint GetUndoRedoHint(Modification modification)
        {
            // Always the whole page, because moving these edges changes the page's header and
            // footer heights.
            return UndoRedoHint.WholePage;
        }

        public override Modification CreateModification(ModificationPoint point, Element[] context, Vector locationDelta, double zoom)
        {
            // Points of any other type produce no modification.
            if (point as ContentModificationPoint == null)
                return null;
            return base.CreateModification(point, context, locationDelta, zoom);
        }

        /// <summary>
        /// Is called to render a preview of the modification.
        /// </summary>
        /// <param name="dc">The drawing context of the user control</param>
        /// <param name="modification">Contains informations about the amount of movement of a mousepoint</param>
        /// <param name="zoom">The current zoom factor of the report control</param>
        /// <param name="snapToGrid">Is <c>true</c> when the new location should be snapped to the grid</param>
        public override void PreviewModification(DrawingContext dc, Modification modification, double zoom, bool snapToGrid)
        {
            var simpleModification = modification as SimpleModification;
            var contentModificationPoint = modification.ModificationPoint as ContentModificationPoint;
            // Preview needs a content handle, a SimpleModification and a page inside a report;
            // otherwise nothing is drawn.
            if (contentModificationPoint == null || simpleModification == null || Content.Page?.Report == null)
                return;

            var rect = Content.GetBounds(BoundsReference.Global);
            // Dragged bounds are the current global bounds shifted by the location delta and grown
            // by the size delta.
            rect = new Rect(rect.X + simpleModification.LocationDelta.X, rect.Y + simpleModification.LocationDelta.Y,
                rect.Width + simpleModification.SizeDelta.X, rect.Height + simpleModification.SizeDelta.Y);

            var textFormat = CreateTextFormat();
            // One device-independent pixel in millimetres, corrected for zoom.
            var pen = new Pen(ModificationPreviewPen.Brush, 25.4 / 96 / zoom);

            if (IsTopModificationPoint(contentModificationPoint))
            {
                // Clamped between 0 and content height + header height − MinElementSize. With 200
                // mm of content and a 20 mm header, a top of −10 becomes 0 and a top of 250
                // becomes 220 mm − MinElementSize.
                var top = Math.Max(0, Math.Min((Content.Height + Content.Page.Header.Height - Zenlelio.WELVIREL.NGPS.Element.Element.MinElementSize).AsMm, rect.Top));
                // The label reuses the header element's description resource, since this edge sets
                // the header height.
                var description = ResourceHelper.Get(typeof(HeaderElement), nameof(Element.Description));
                PreviewMoveLine(dc, zoom, rect, top, description, textFormat, pen);
            }
            else if (IsBottomModificationPoint(contentModificationPoint))
            {
                // Clamped between header height + MinElementSize and the paper height, so the
                // footer can neither overlap the minimum content nor go negative.
                var bottom = Math.Max((Content.Page.Header.Height + Zenlelio.WELVIREL.NGPS.Element.Element.MinElementSize).AsMm, Math.Min(Content.Page.PaperSize.Height.AsMm, rect.Bottom));
                var description = ResourceHelper.Get(typeof(FooterElement), nameof(Element.Description));
                PreviewMoveLine(dc, zoom, rect, bottom, description, textFormat, pen);
            }
        }

        private static void PreviewMoveLine(DrawingContext dc, double zoom, Rect rect, double positionY, string description, string textformat, Pen pen)
        {
            var text = new System.Text.StringBuilder();
            // The value is shown in millimetres or in inches (divided by 25.4), depending on
            // UnitValue.PrintAsMm, followed by the display unit string.
            text.Append(description).Append(": ").AppendFormat(textformat, UnitValue.PrintAsMm ? positionY : positionY / 25.4f).Append(UnitValue.DisplayUnitString);
            var fontStyle = new FontStyle(ModificationPreviewColor,
                new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle, SystemFonts.MessageFontWeight, default(FontStretch)),
                ModificationPreviewPen.Thickness / zoom * 25, SystemFonts.MessageFontTextDecorations);
            var formattedText = fontStyle.CreateFormattedText(text.ToString());
            formattedText.TextAlignment = TextAlignment.Center;

            var middle = new Point(rect.Width / 2, positionY);
            // The label box starts at the line's height and is twice the text width plus one pixel
            // wide, centred on middle.X.
            var textRect = new Rect(middle.X - formattedText.Width - 25.4 / 96, middle.Y, 2 * (formattedText.Width + 25.4 / 96), formattedText.Height);
            dc.PushGuidelineSet(new GuidelineSet(new double[] { textRect.Left + pen.Thickness / 2, textRect.Right + pen.Thickness / 2 },
                new double[] { positionY + pen.Thickness / 2, positionY + formattedText.Height + pen.Thickness / 2 }));
            dc.DrawLine(pen, new Point(rect.Left, positionY), new Point(rect.Right, positionY));
            dc.DrawRectangle(Brushes.WhiteSmoke, new Pen(Brushes.Gray, pen.Thickness), textRect);
            // With centred alignment, middle.X is the horizontal centre of the text.
            dc.DrawText(formattedText, middle);
            // Pops the guideline set pushed before drawing.
            dc.Pop();
        }

        private static string CreateTextFormat()
        {
            // With DecimalPlaces 2 the result is "{0:0.00}"; with 0 or fewer it is "{0:0}".
            System.Text.StringBuilder format = new System.Text.StringBuilder("{0:0");
            if (UnitValue.DecimalPlaces > 0)
            {
                format.Append(".");
                for (int i = 0; i < UnitValue.DecimalPlaces; i++)
                {
                    format.Append("0");
                }
            }
            format.Append("}");
            return format.ToString();
        }

        /// <summary>
        /// Performs the modification.
        /// </summary>
        /// <param name="modification">Contains information about the modification, e.g. who was modified and what is the new value</param>
        /// <param name="snapToGrid">Is <c>true</c> when the new location should be snapped to the grid</param>
        public override void PerformModification(Modification modification, bool snapToGrid)
        {
            Page page = Content.Page;
            // Without a page inside a report, header and footer heights cannot be changed.
            if (page?.Report == null)
                return;

            var simpleModification = modification as SimpleModification;
            var contentModificationPoint = modification.ModificationPoint as ContentModificationPoint;
            if (contentModificationPoint != null && simpleModification != null)
            {
                Rect rect = Content.GetBounds(BoundsReference.Global);
                rect = new Rect(rect.X + simpleModification.LocationDelta.X, rect.Y + simpleModification.LocationDelta.Y,
                    rect.Width + simpleModification.SizeDelta.X, rect.Height + simpleModification.SizeDelta.Y);

                if (IsTopModificationPoint(contentModificationPoint))
                {
                    // Same clamp as the preview, using the header height read before this
                    // assignment. For example, with a 20 mm header and 200 mm of content, dragging
                    // to y = 30 sets the header to 30 mm.
                    page.Header.Height = new UnitValue(Math.Max(0, Math.Min((Content.Height + page.Header.Height - Zenlelio.WELVIREL.NGPS.Element.Element.MinElementSize).AsMm, rect.Top)), PageUnit.Mm, false);
                }
                else if (IsBottomModificationPoint(contentModificationPoint))
                {
                    // The footer height is the distance from the clamped bottom edge to the paper
                    // bottom. A bottom edge at 270 mm on 297 mm paper gives a 27 mm footer.
                    page.Footer.Height = page.PaperSize.Height - new UnitValue(Math.Max((page.Header.Height + Zenlelio.WELVIREL.NGPS.Element.Element.MinElementSize).AsMm, Math.Min(page.PaperSize.Height.AsMm, rect.Bottom)), PageUnit.Mm, false);
                }
            }
        }

        private static bool IsBottomModificationPoint(ContentModificationPoint contentModificationPoint)
        {
            // True for the three bottom types; only the two bottom corners are actually created by
            // this helper.
            return contentModificationPoint.Type == DefaultModificationPointType.Bottom ||
                   contentModificationPoint.Type == DefaultModificationPointType.BottomLeft ||
                   contentModificationPoint.Type == DefaultModificationPointType.BottomRight;
        }

        private static bool IsTopModificationPoint(ContentModificationPoint contentModificationPoint)
        {
            // True for the three top types; only the two top corners are actually created by this
            // helper.
            return contentModificationPoint.Type == DefaultModificationPointType.Top ||
                   contentModificationPoint.Type == DefaultModificationPointType.TopLeft ||
                   contentModificationPoint.Type == DefaultModificationPointType.TopRight;
        }
    }
}
