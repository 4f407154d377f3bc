/*
 * Provides editing behaviour for header and footer elements. It offers snap lines along the
 * element's own global bounds and, when the page's report has non-empty margins, along the four
 * margin lines of the paper. Its four corner handles are content modification points built against
 * the page content. Creating, previewing and performing a modification are handed to the page
 * content's modification helper. Undo and redo are recorded for the whole page, and no bounding
 * rectangle is shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    using Globals;

    public class HeaderFooterModificationHelper : ModificationHelper
    {
        public HeaderFooterModificationHelper(HeaderElement header) : base(header)
        {
        }

        public HeaderFooterModificationHelper(FooterElement footer) : base(footer)
        {
        }

        public override SnapLine[] SnapLines
        {
            get
            {
                // Capacity 8 covers the four element-bound lines plus at most four margin lines.
                var snapLines = new List<SnapLine>(8);

                var elementBounds = Element.GetBounds(BoundsReference.Global);
                snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, elementBounds));
                snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, elementBounds));
                snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, elementBounds));
                snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, elementBounds));

                // Margin lines are added only when the page belongs to a report whose margins are
                // not empty; otherwise just the four element lines are returned.
                if (Element.Page.Report != null && !Element.Page.Report.Margins.IsEmpty)
                {
                    // The paper rectangle starts at the origin, so margin positions below are
                    // measured in millimetres from the paper's top-left corner.
                    var pageBounds = new Rect(Element.Page.PaperSize.AsMm);

                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Top, new Point(0, Element.Page.Report.Margins.Top.AsMm), pageBounds.Width));
                    // The bottom margin line lies up from the paper's bottom edge, for example 297
                    // - 20 = 277 mm on a 297 mm tall page with a 20 mm margin, and spans the full
                    // paper width.
                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Bottom, new Point(0, pageBounds.Height - Element.Page.Report.Margins.Bottom.AsMm), pageBounds.Width));
                    // The left and right margin lines are vertical, so their length is the paper
                    // height rather than its width.
                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Left, new Point(Element.Page.Report.Margins.Left.AsMm, 0), pageBounds.Height));
                    snapLines.Add(SnapLine.CreateBoundsSnapLine(SnapBorderType.Right, new Point(pageBounds.Width - Element.Page.Report.Margins.Right.AsMm, 0), pageBounds.Height));
                }

                return snapLines.ToArray();
            }
        }

        public override IEnumerable<ModificationPoint> ModificationPoints
        {
            get
            {
                // Without an element there is nothing to drag, so an empty array is returned
                // instead of null.
                if (Element != null)
                {
                    // Each corner handle pairs this header or footer with the page content, so a
                    // drag on it is processed as a content modification.
                    return new[]
                    {
                        new ContentElementModificationHelper.ContentModificationPoint((PagePart)Element, Element.Page.Content, DefaultModificationPointType.TopLeft),
                        new ContentElementModificationHelper.ContentModificationPoint((PagePart)Element, Element.Page.Content, DefaultModificationPointType.TopRight),
                        new ContentElementModificationHelper.ContentModificationPoint((PagePart)Element, Element.Page.Content, DefaultModificationPointType.BottomLeft),
                        new ContentElementModificationHelper.ContentModificationPoint((PagePart)Element, Element.Page.Content, DefaultModificationPointType.BottomRight)
                    };
                }

                return new ModificationPoint[0];
            }
        }
        public override bool BoundingRectVisible => false;

        public override UndoRedoHint GetUndoRedoHint(Modification modification)
        {
            // The whole page is recorded because the modification is carried out through the page
            // content rather than this element alone.
            return UndoRedoHint.WholePage;
        }

        public override Modification CreateModification(ModificationPoint point, Element[] context, Vector locationDelta, double zoom)
        {
            // The content helper builds the modification, so the same drag rules apply here as on
            // the content itself.
            return Element.Page.Content.ModificationHelper.CreateModification(point, context, locationDelta, zoom);
        }

        public override void PreviewModification(DrawingContext dc, Modification modification, double zoom, bool snapToGrid)
        {
            Element.Page.Content.ModificationHelper.PreviewModification(dc, modification, zoom, snapToGrid);
        }

        public override void PerformModification(Modification modification, bool snapToGrid)
        {
            Element.Page.Content.ModificationHelper.PerformModification(modification, snapToGrid);
        }
    }
}
