/*
 * Defines an abstract container tied to one page. It turns off the element features that do not
 * apply here: CAD locations, hyper-refs, pinning, border, connection points and interactive
 * modification. It also hides the matching property-grid entries. Its layout area is clamped to
 * the page margins. Any change to its layout also re-lays-out the page. Rendering clips the
 * children to the part's outline. In design-mode display, children that lie off the paper are
 * still drawn without clipping.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    [ToolboxVisible(false)]
    public abstract class PagePart : Container
    {
        private readonly Page _Page;

        protected PagePart(ILayoutProvider layoutProvider, Page page, UnitSize size)
            : base(layoutProvider, size)
        {
            SupportsCadLocations = false;
            SupportsHyperRefs = false;
            _Page = page;
        }

        [Browsable(false)]
        public override BorderStyle Border
        {
            get { return base.Border; }
            set { base.Border = value; }
        }

        public override bool CanOptimizeConnectionPoint => false;

        /// <summary>
        /// A new, empty collection is returned on every read, so no connection points can ever be
        /// added that persist.
        /// </summary>
        public override ConnectionPointCollection ConnectionPoints => new ConnectionPointCollection();

        public override Page Page
        {
            get
            {
                Page page = _Page;
                // A MasterPage is replaced by the page it holds, so the result is that inner page
                // rather than the master.
                if (page is MasterPage mp)
                    page = mp.Page;

                return page;
            }
        }

        /// <summary>
        /// The setter ignores its value, so a page part can never be pinned.
        /// </summary>
        public override bool Pinned
        {
            get { return false; }
            set { }
        }

        public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties(propertyDescriptors);
            propertyDescriptors.Remove("Transform");
            propertyDescriptors.Remove("Border");
            propertyDescriptors.Remove("Margin");
            propertyDescriptors.Remove("CanOptimizeConnectionPoint");
            propertyDescriptors.Remove("Pinned");
            propertyDescriptors.Remove("HasGroupConnectionPoints");
            propertyDescriptors.Remove("SelectionGroup");
        }

        protected override ModificationHelper InitializeModificationHelper()
        {
            return new NullModificationHelper(this);
        }

        protected override bool RenderDataBinding(DrawingContext dc, Rect bounds, ReportRenderOptions renderOptions)
        {
            return false;
        }

        protected override void PerformParentLayout()
        {
            base.PerformParentLayout();
            // Also lays out the owning page. This step is skipped when the part has no page.
            Page?.PerformPageLayout();
        }

        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);
            PerformParentLayout(); //resets the margins (we want to store margins, but the full container, otherwise we get overlapping margins)
            Border = null; //border should be removed
        }

        /// <summary>
        /// Clamps the container area to the printable region of the paper, in page coordinates. For
        /// example, with area (0,0,210,30), location (0,0), 10 mm margins and 210×297 mm paper, the
        /// bounds are 10, 10, 200 and 30, giving the rect (10,10,190,20).
        /// </summary>
        protected override Rect OnCalculateLayoutRect(Rect containerArea)
        {
            var layoutRect = containerArea;
            if (Page?.Report != null)
            {
                var margin = Page.Report.Margins;
                var pageSize = Page.PaperSize;
                //for number positioning we need to calculate the offset position
                layoutRect.Offset(Transform.Location.AsMm.X, Transform.Location.AsMm.Y);
                double left = Math.Max(layoutRect.Left, margin.Left.AsMm);
                double top = Math.Max(layoutRect.Top, margin.Top.AsMm);
                double right = Math.Min(layoutRect.Right, pageSize.AsMm.Width - margin.Right.AsMm);
                double bottom = Math.Min(layoutRect.Bottom, pageSize.AsMm.Height - margin.Bottom.AsMm);
                // Math.Abs keeps the width and height from going negative when the area lies
                // wholly inside a margin. WPF's Rect throws an exception on a negative size.
                layoutRect = new Rect(left, top, Math.Abs(right - left), Math.Abs(bottom - top));
                layoutRect.Offset(-Transform.Location.AsMm.X, -Transform.Location.AsMm.Y);
            }
            return layoutRect;
        }

        protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            // With no children there is nothing to draw or clip.
            if (Children.Count == 0)
                return;

            if (ClipChildren)
            {
                if (DesignMode && renderOptions == ReportRenderOptions.Display)
                {
                    //in order to allow the user to view and modify out-of-bounds elements, we split the elements in two sets:
                    // - elements in bounds -> clipped
                    // - elements out-of-bounds -> not clipped

                    int clippedCount = 0;
                    int notClippedCount = 0;
                    // Both arrays get room for every child and are trimmed to their real counts
                    // with Array.Resize before use.
                    var clippedElements = new Element[Children.Count];
                    var notClippedElements = new Element[Children.Count];

                    foreach (var element in Children)
                    {
                        // A child counts as in bounds when its global bounds intersect the paper
                        // rectangle that starts at the origin.
                        if (new Rect(Page.PaperSize.AsMm).IntersectsWith(element.GetBounds(BoundsReference.Global)))
                        {
                            clippedElements[clippedCount] = element;
                            ++clippedCount;
                        }
                        else
                        {
                            notClippedElements[notClippedCount] = element;
                            ++notClippedCount;
                        }
                    }

                    if (clippedCount > 0)
                    {
                        Array.Resize(ref clippedElements, clippedCount);
                        // In-bounds children are drawn first and off-page children after them, so
                        // each set keeps its own order but the two sets do not mix.
                        RenderElementsClipped(dc, renderOptions, clippedElements);
                    }

                    if (notClippedCount > 0)
                    {
                        Array.Resize(ref notClippedElements, notClippedCount);
                        RenderElements(dc, renderOptions, notClippedElements);
                    }
                }
                else
                {
                    RenderElementsClipped(dc, renderOptions, Children);
                }
            }
            else
            {
                RenderElements(dc, renderOptions, Children);
            }
        }

        private void RenderElementsClipped(DrawingContext dc, ReportRenderOptions renderOptions, System.Collections.Generic.IEnumerable<Element> elements)
        {
            // Clips to the part's outline. The Pop below removes the clip once all elements have
            // been drawn.
            dc.PushClip(this.ElementPath);

            foreach (var element in elements)
                element.Render(dc, renderOptions);

            dc.Pop();
        }

        private void RenderElements(DrawingContext dc, ReportRenderOptions renderOptions, System.Collections.Generic.IEnumerable<Element> elements)
        {
            foreach (var element in elements)
                element.Render(dc, renderOptions);
        }
    }
}
