/*
 * Shows one report page as a WPF element in three stacked layers: a background drawing of the
 * paper, master page and page content; a canvas tree of live controls for interactive elements;
 * and an overlay drawing. Zoom, rotation, centering and scroll offset all write into one shared
 * TransformGroup, which both drawing hosts and the root canvas use, so the three layers stay
 * aligned. A ScrollViewer drives the view through IScrollInfo: MeasureOverride computes the scroll
 * extent from the paper rectangle plus margin, and ArrangeOverride centres the page, applies the
 * scroll offset and raises DrawingOffsetChanged. Refresh must run on the dispatcher thread and
 * rebuilds the three layers in bottom-to-top order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Element = Zenlelio.WELVIREL.NGPS.Element.Element;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    /// <summary>
    /// Page geometry is kept in millimetres and visuals in WPF pixels, and the constants below
    /// convert between them. Visual children are fixed at index 0 for the page image, 1 for the
    /// interactive canvas and 2 for the overlay.
    /// </summary>
    public class ReportPagePresenter : FrameworkElement, IScrollInfo, IDisposable
    {
        /// <summary>
        /// A WPF device-independent pixel is 1/96 inch, so one millimetre is 96 / 25.4 ≈ 3.7795
        /// pixels. MillimeterPerPixel is the reciprocal of this value.
        /// </summary>
        private const double PixelPerMillimeter = 3.7795275590551185;
        private const double MillimeterPerPixel = 0.26458333333333334;
        /// <summary>
        /// Equals 10 × PixelPerMillimeter. Scroll offsets are in zoomed screen pixels, so one line
        /// step or wheel notch moves 37.8 pixels at any zoom, which is ten millimetres of page at
        /// zoom 1.
        /// </summary>
        private const double ScrollLineStep = 37.795275590551185;
        private const double ScrollWheelStep = 37.795275590551185;

        /// <summary>
        /// A total margin, not a per-side margin. CalculatePaperRect adds half of it to each side,
        /// divided by zoom, so the screen margin stays 5 mm worth of pixels per side at every zoom.
        /// </summary>
        public static readonly UnitSize DefaultPaperSizeMargin = new UnitSize(10.0, 10.0, PageUnit.Mm);
        public static readonly UnitSize NonePaperSizeMargin = new UnitSize(0.0, 0.0, PageUnit.Mm);
        private static readonly ILog Log = LogManager.GetLogger("ReportPagePresenter");

        /// <summary>
        /// Background layer. It is created with a border and may get a bitmap cache.
        /// </summary>
        private readonly DrawingHost _ReportPageImage;
        /// <summary>
        /// Overlay layer, created without a border and drawn above the interactive controls.
        /// </summary>
        private readonly DrawingHost _ReportPageOverlayImage;
        private readonly ReportRenderOptions _RenderOptions;
        private readonly Canvas _InteractiveElementsRoot;
        /// <summary>
        /// Kept as a field so that EditorMode can change its opacity without rendering the master
        /// page again.
        /// </summary>
        private readonly DrawingGroup _MasterPageDrawing = new DrawingGroup();
        /// <summary>
        /// Maps each interactive element to its hosting control. UpdateInteractiveElements uses the
        /// keys to reconcile hosts against the page's current elements.
        /// </summary>
        private readonly ConcurrentDictionary<InteractiveElement, InteractiveElementHost> _InteractiveElements = new ConcurrentDictionary<InteractiveElement, InteractiveElementHost>();
        /// <summary>
        /// Two-way map between container IDs and the canvases that hold their elements. The
        /// constructor registers the root canvas, and this ends the upward recursion in
        /// GetInteractiveElementParentCanvas.
        /// </summary>
        private readonly BidiDictionary<ElementID, Canvas> _InteractiveElementCanvases = new BidiDictionary<ElementID, Canvas>();
        private readonly RotateTransform _Rotation = new RotateTransform();
        private readonly ScaleTransform _Scaling = new ScaleTransform(1.0, 1.0);
        /// <summary>
        /// Full view transform: rotation and scale about the page centre, then the centring offset,
        /// then the negative scroll translation.
        /// </summary>
        private readonly TransformGroup _Transform;
        /// <summary>
        /// Children apply in order. The translation first moves the page centre to the origin, so
        /// zoom and rotation pivot about that centre.
        /// </summary>
        private readonly TransformGroup _TransformRotationScale;
        /// <summary>
        /// Set in ArrangeOverride to minus half the paper size. In editor mode it uses minus half
        /// the content size, shifted by the content origin.
        /// </summary>
        private readonly TranslateTransform _TranslationZero = new TranslateTransform(0.0, 0.0);
        private readonly TranslateTransform _Translation = new TranslateTransform(0.0, 0.0);
        /// <summary>
        /// Set in ArrangeOverride to half of the larger of extent and viewport, which places the
        /// page centre in the middle of the scrollable area.
        /// </summary>
        private readonly TranslateTransform _CenterOffset = new TranslateTransform(0.0, 0.0);
        /// <summary>
        /// Scroll state read by the IScrollInfo members and written by VerifyScrollData,
        /// CoerceOffsets and the Set*Offset methods.
        /// </summary>
        private readonly ScrollData _ScrollData = new ScrollData();
        private double _Zoom = 1.0;
        private bool _EditorMode;
        /// <summary>
        /// Starts as the default UnitSize. Callers can assign DefaultPaperSizeMargin or
        /// NonePaperSizeMargin.
        /// </summary>
        private UnitSize _PaperSizeMargin;

        /// <summary>
        /// Requires a page that belongs to a report, and throws otherwise. The constructor builds
        /// the transforms and layers, then renders once through Refresh.
        /// </summary>
        public ReportPagePresenter(Page page, ReportRenderOptions renderOptions, bool enableBitmapCache)
        {
            if (page.Report == null)
            {
                throw new InvalidOperationException("Page can not be rendered since the page does not belong to any report!");
            }

            _RenderOptions = renderOptions;

            // Layout rounding and pixel snapping keep the thin page border and the control edges
            // crisp at fractional positions.
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            Page = page;
            // Lets Page become null when the page is disposed. Dispose removes this handler again.
            Page.Disposed += Page_Disposed;

            _TransformRotationScale = new TransformGroup
                                      {
                                              Children =
                                              {
                                                      _TranslationZero,
                                                      _Scaling,
                                                      _Rotation
                                              }
                                      };

            _Transform = new TransformGroup
                         {
                                 Children =
                                 {
                                         _TransformRotationScale,
                                         _CenterOffset,
                                         _Translation
                                 }
                         };

            // Paper size in pixels, starting at the origin. For example, A4 at 210 × 297 mm gives
            // about 793.7 × 1122.5 pixels.
            var paperSize = new Rect((Size)((Vector)page.PaperSize.AsMm * PixelPerMillimeter));

            _ReportPageImage = new DrawingHost(_Transform, paperSize, true);

            // The bitmap cache is used only when the caller asks for it and the global setting
            // does not disable it.
            if (enableBitmapCache && !GlobalSettings.Settings.DisableBitmapCache)
            {
                _ReportPageImage.CacheMode = new BitmapCache
                                             {
                                                     EnableClearType = true,
                                                     SnapsToDevicePixels = true
                                             };
            }

            _ReportPageOverlayImage = new DrawingHost(_Transform, paperSize, false);

            _InteractiveElementsRoot = new Canvas { Name = "InteractiveElementsRoot" };

            // RootCanvas carries the same _Transform as the drawing hosts, so interactive controls
            // line up with the drawn page at any zoom, rotation or scroll position.
            RootCanvas = new Canvas
                         {
                                 Name = "RootCanvas",
                                 RenderTransform = _Transform,
                                 HorizontalAlignment = HorizontalAlignment.Left,
                                 VerticalAlignment = VerticalAlignment.Top
                         };

            // Elements whose container is the content's parent are placed directly in the root
            // canvas. Deeper containers get nested canvases below it.
            _InteractiveElementCanvases.Add(Page.Content.Parent.ID, _InteractiveElementsRoot);

            TextOptions.SetTextFormattingMode(RootCanvas, TextFormattingMode.Ideal);

            // Cycle mode makes Tab and arrow navigation wrap around within the page instead of
            // leaving it.
            KeyboardNavigation.SetTabNavigation(_InteractiveElementsRoot, KeyboardNavigationMode.Cycle);
            KeyboardNavigation.SetDirectionalNavigation(_InteractiveElementsRoot, KeyboardNavigationMode.Cycle);
            KeyboardNavigation.SetControlTabNavigation(_InteractiveElementsRoot, KeyboardNavigationMode.Cycle);

            // attention! adding order defines the zIndex! background first, overlay second!
            RootCanvas.Children.Add(_InteractiveElementsRoot);
            // This order must match the indices returned by GetVisualChild and
            // VisualChildrenCount.
            AddVisualChild(_ReportPageImage);
            AddVisualChild(RootCanvas);
            AddVisualChild(_ReportPageOverlayImage);

            // Refresh renders all three layers once so the page is visible before any external
            // call.
            Refresh();
        }

        /// <summary>
        /// Raised from ArrangeOverride only when DrawingOffset moves by more than 0.0001 pixels on
        /// either axis.
        /// </summary>
        public event EventHandler DrawingOffsetChanged;

        /// <summary>
        /// Becomes null when the page raises Disposed or when Dispose is called. Refresh and the
        /// layout overrides then skip all page work.
        /// </summary>
        public Page? Page { get; private set; }

        public bool RenderBorder
        {
            get { return _ReportPageImage.RenderBorder; }
            set { _ReportPageImage.RenderBorder = value; }
        }

        /// <summary>
        /// Extra drawing that the caller can fill. Each Refresh places it under the page's own
        /// overlay in the overlay layer.
        /// </summary>
        public DrawingGroup Overlay { get; } = new DrawingGroup();

        /// <summary>
        /// Changing the mode fades the master page to half opacity. It also rebuilds interactive
        /// elements, because GetPageRenderMode depends on this flag and CalculateContentRect grows
        /// in editor mode.
        /// </summary>
        public bool EditorMode
        {
            get
            {
                return _EditorMode;
            }
            set
            {
                if (_EditorMode == value)
                {
                    return;
                }

                _EditorMode = value;
                _MasterPageDrawing.Opacity = _EditorMode ? 0.5 : 1.0;
                // UpdateInteractiveElements ends with InvalidateMeasure, so the larger editor-mode
                // extent is picked up without a separate call.
                UpdateInteractiveElements();
            }
        }

        public double Zoom
        {
            get
            {
                return _Zoom;
            }
            set
            {
                // The 1e-12 tolerance ignores changes too small to matter, which avoids needless
                // layout passes.
                if (value.IsEqualTo(_Zoom, 1e-12))
                {
                    return;
                }

                // Called before _Scaling changes so the border pen thickness and guidelines match
                // the new zoom.
                _ReportPageImage.ApplyZoom(value);
                _Scaling.ScaleX = _Scaling.ScaleY = _Zoom = value;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Angle is in degrees, as RotateTransform uses. It pivots about the page centre because
        /// _TranslationZero runs first in _TransformRotationScale.
        /// </summary>
        public double RotationAngle
        {
            get { return _Rotation.Angle; }
            set
            {
                if (value.IsEqualTo(_Rotation.Angle, 1e-12))
                {
                    return;
                }

                _Rotation.Angle = value;
                // A rotated page has a different bounding extent, so measure must run again to
                // recompute the scroll data.
                InvalidateMeasure();
            }
        }

        public bool HasInteractiveElements => _InteractiveElements.Count > 0;

        /// <summary>
        /// Fixed at three, matching the AddVisualChild calls in the constructor.
        /// </summary>
        protected override int VisualChildrenCount => 3;

        /// <summary>
        /// Pixel position of the visible area's corner relative to the page. It includes the scroll
        /// offset, minus half the margin, plus the editor-mode content shift, minus any centring of
        /// small content.
        /// </summary>
        public Vector DrawingOffset { get; private set; }

        /// <summary>
        /// Same as DrawingOffset but without the editor-mode content shift. It is only assigned
        /// together with DrawingOffset.
        /// </summary>
        public Vector PageDrawingOffset { get; private set; }

        public UnitSize PaperSizeMargin
        {
            get
            {
                return _PaperSizeMargin;
            }
            set
            {
                // Only invalidates layout. The margin is applied in MeasureOverride through
                // CalculatePaperRect and in ArrangeOverride through drawingOffset.
                _PaperSizeMargin = value;
                InvalidateMeasure();
            }
        }

        internal Canvas RootCanvas { get; }

        /// <summary>
        /// Exposes the background layer element that shows the page.
        /// </summary>
        internal FrameworkElement ReportPageDrawingElement => _ReportPageImage;

        private void Page_Disposed(object sender, EventArgs e)
        {
            Page = null;
        }

        /// <summary>
        /// VerifyAccess throws when Refresh is called off the dispatcher thread. The three steps
        /// run background, then controls, then overlay, and an ObjectDisposedException from the
        /// page is only logged.
        /// </summary>
        public void Refresh()
        {
            Dispatcher.VerifyAccess();

            if (Page == null)
            {
                return;
            }

            try
            {
                UpdateReportPageDrawing();
                UpdateInteractiveElements();
                UpdateReportPageOverlayDrawing();
            }
            catch (ObjectDisposedException exception)
            {
                Log.Warn("The page cannot be refreshed. It has already been disposed.", exception);
            }
        }

        /// <summary>
        /// Inverts the full view transform and converts pixels to millimetres. When the transform
        /// cannot be inverted, for example at zoom 0, it returns the origin.
        /// </summary>
        public UnitPoint ScreenToPage(Point pt)
        {
            var invert = _Transform.Inverse;

            if (invert == null)
            {
                return UnitPoint.Zero;
            }

            var transformed = invert.Transform(pt);
            // For example, a pixel distance of 37.795 maps back to 10 mm.
            return new UnitPoint((Vector)transformed * MillimeterPerPixel, PageUnit.Mm);
        }

        /// <summary>
        /// Reverse of ScreenToPage: converts millimetres to pixels, then applies zoom, rotation,
        /// centring and scroll.
        /// </summary>
        public Point PageToScreen(UnitPoint pt)
        {
            return _Transform.Transform((Point)((Vector)pt.AsMm * PixelPerMillimeter));
        }

        /// <summary>
        /// Returns the host's live _FinalDrawing instance, so a later Refresh changes the drawing
        /// the caller holds.
        /// </summary>
        public Drawing GetReportPageDrawing()
        {
            return _ReportPageImage.CreateFinalDrawing();
        }

        public Drawing GetReportOverlayDrawing()
        {
            return _ReportPageOverlayImage.CreateFinalDrawing();
        }

        public Canvas GetInteractiveElementsRoot()
        {
            return _InteractiveElementsRoot;
        }

        /// <summary>
        /// Builds the page in millimetre units: a white paper rectangle, then the master page when
        /// the page uses one, then the page's own content. ApplyDrawing then scales the result to
        /// pixels.
        /// </summary>
        private void UpdateReportPageDrawing()
        {
            var page = Page;

            if (page == null || page.IsDisposed)
            {
                return;
            }

            var report = page.Report;

            if (report == null)
            {
                return;
            }

            // new Rect(Size) starts at the origin, so the paper spans 0,0 to its width and height
            // in millimetres.
            var paper = new Rect(page.PaperSize.AsMm);

            var drawing = new DrawingGroup();

            using (var dc = drawing.Open())
            {
                dc.DrawRectangle(Brushes.White, null, paper);

                // Cleared on every refresh. A page without a master page then leaves the group
                // empty, so nothing from an earlier render remains.
                _MasterPageDrawing.Children.Clear();

                if (page.UseMasterPage)
                {
                    using (var masterDc = _MasterPageDrawing.Open())
                    {
                        report.MasterPage.Render(masterDc, _RenderOptions, page);
                    }
                }

                // Reapplied here because the group's drawing was just replaced. The EditorMode
                // setter only covers later mode changes.
                _MasterPageDrawing.Opacity = EditorMode ? 0.5 : 1.0;
                dc.DrawDrawing(_MasterPageDrawing);

                var childDrawingGroup = new DrawingGroup();

                using (var childDc = childDrawingGroup.Open())
                {
                    page.Render(childDc, _RenderOptions);
                }

                dc.DrawDrawing(childDrawingGroup);
            }

            _ReportPageImage.ApplyDrawing(drawing);
            // Setting PaperSize resizes the clip and rebuilds the host's render drawing, so the
            // new paper size and border take effect.
            _ReportPageImage.PaperSize = new Rect(0.0, 0.0, paper.Width * PixelPerMillimeter, paper.Height * PixelPerMillimeter);
            // Sizes the root canvas to the paper in pixels so the centring in ArrangeOverride
            // matches the canvas bounds.
            RootCanvas.Width = page.PaperSize.AsMm.Width * PixelPerMillimeter;
            RootCanvas.Height = page.PaperSize.AsMm.Height * PixelPerMillimeter;
        }

        private PageRenderMode GetPageRenderMode()
        {
            // Printer and thumbnail render options take precedence. EditorMode only chooses
            // between design and normal mode for other options.
            if (_RenderOptions == ReportRenderOptions.Printer)
            {
                return PageRenderMode.Print;
            }

            if (_RenderOptions == ReportRenderOptions.Thumbnail)
            {
                return PageRenderMode.Thumbnail;
            }

            return EditorMode ? PageRenderMode.Design : PageRenderMode.Normal;
        }

        /// <summary>
        /// Reconciles hosted controls with the page's visible interactive elements. It creates
        /// missing hosts, updates mode, transform and z-order, assigns tab order, removes stale
        /// hosts and then simplifies the canvas tree.
        /// </summary>
        private void UpdateInteractiveElements()
        {
            // Every known element starts as a removal candidate. Each visible element found below
            // takes itself out of this set.
            var elementsToBeRemoved = new HashSet<InteractiveElement>(_InteractiveElements.Keys);

            // tab navigation stuff:
            // map from tab indizes to elements
            var tabIndizes = new Dictionary<int, List<InteractiveElement>>();

            // Without a report, the method returns before any host is created, updated or removed.
            if (Page?.Report == null)
            {
                InvalidateMeasure();
                return;
            }

            var renderMode = GetPageRenderMode();

            var elements = Page.FindAll<InteractiveElement>(true).ToArray();

            // attention! zIndex ATTENTION
            // the ordering of the interactive elements is IMPORTANT.
            // they MUST be ordered from the bottom-most element that appears first to the top-most that is drawn on top of anything else
            var zIndex = 0;
            foreach (var element in elements.Where(IsVisible))
            {
                // Elements that are not tab stops, and negative indices, all go into the -1
                // bucket. For example, a TabIndex of -5 is treated as -1.
                var tabIndex = element.IsTabStop ? Math.Max(element.TabIndex, -1) : -1;

                if (!tabIndizes.TryGetValue(tabIndex, out var elementsWithSameTabIndex))
                {
                    elementsWithSameTabIndex = new List<InteractiveElement>();
                    tabIndizes[tabIndex] = elementsWithSameTabIndex;
                }
                elementsWithSameTabIndex.Add(element);

                // A host is created only the first time an element is seen, and it is attached to
                // its container's canvas. Later refreshes reuse the host and only update its mode
                // and transform.
                var elementVisual = _InteractiveElements.GetOrAdd(
                        element, _ =>
                                 {
                                     var newVisual = new InteractiveElementHost(element, renderMode);
                                     GetInteractiveElementParentCanvas(element).Children.Add(newVisual);
                                     return newVisual;
                                 });

                elementVisual.SetRenderMode(renderMode);

                // Converts pixels to millimetres, applies the element's global transform in
                // millimetres, and converts back. For example, a 10 mm translation becomes an
                // offset of about 37.8 pixels.
                var matrix = Matrix.Identity;
                matrix.Scale(MillimeterPerPixel, MillimeterPerPixel);
                matrix.Append(element.GlobalRenderTransform.Value);
                matrix.Scale(PixelPerMillimeter, PixelPerMillimeter);

                // Z-index follows the order FindAll returns, so later elements are stacked above
                // earlier ones.
                Panel.SetZIndex(elementVisual, zIndex++);
                elementVisual.RenderTransform = new MatrixTransform(matrix);

                elementVisual.InvalidateMeasure();

                elementsToBeRemoved.Remove(element);
            }

            // Tab indices are renumbered from zero: buckets with indices of zero or more in
            // ascending order, then the -1 bucket last, and document order inside each bucket. For
            // example, TabIndex 3, no tab stop and TabIndex 1 become 1, 2 and 0.
            var currentTabIndex = 0;
            var sortedTabIndizes = tabIndizes.Keys.ToArray();
            Array.Sort(sortedTabIndizes);
            foreach (var element in sortedTabIndizes.Where(index => index >= 0).Concat(sortedTabIndizes.Where(index => index == -1)).SelectMany(index => tabIndizes[index]))
            {
                if (_InteractiveElements.TryGetValue(element, out var elementVisual))
                {
                    KeyboardNavigation.SetTabIndex(elementVisual, currentTabIndex);
                    // Local keeps an enabled tab stop in the sequence. None takes disabled and
                    // non-tab-stop controls out of tab navigation.
                    KeyboardNavigation.SetTabNavigation(elementVisual, element.IsTabStop && element.Enabled ? KeyboardNavigationMode.Local : KeyboardNavigationMode.None);
                }

                currentTabIndex++;
            }

            // Each stale host is detached from its canvas. Canvases that become empty are then
            // removed up the tree.
            foreach (var elementToBeRemoved in elementsToBeRemoved)
            {
                if (_InteractiveElements.TryRemove(elementToBeRemoved, out var hostToBeRemoved))
                {
                    if (hostToBeRemoved.Parent is Canvas canvas)
                    {
                        canvas.Children.Remove(hostToBeRemoved);
                        CleanupEmptyInteractiveElementCanvases(canvas);
                    }
                }
            }

            // there are now a lot of empty canvases that would prevent tabbing out of canvas, and are quite useless
            ThinOutAndJoinCanvases(_InteractiveElementsRoot);

            // we must have all children in a canvas, because elements that ARE in a container without a canvas cannot be made a tab stop
            // thus we must calc a tab index of a parent container and set it as the parents tab index
            SetTabIndexesForCanvas(_InteractiveElementsRoot);

            InvalidateMeasure();
        }

        /// <summary>
        /// An element counts as visible only if it and every ancestor up the Parent chain report
        /// visible for the current render options.
        /// </summary>
        private bool IsVisible(Element.Element element)
        {
            var visible = element.IsVisible(element.DesignMode, _RenderOptions);

            return visible && (element.Parent == null || IsVisible(element.Parent));
        }

        /// <summary>
        /// Lifts the child canvases of any non-root canvas that holds only canvases into that
        /// canvas's parent, then removes the emptied canvas and its registration. The check also
        /// catches an empty canvas, because 0 equals 0.
        /// </summary>
        private void ThinOutAndJoinCanvases(Canvas? canvas)
        {
            if (canvas?.Children == null)
            {
                return;
            }

            // Captured before any children are moved, so the recursion at the end still visits
            // canvases after they have been lifted to the parent.
            var childCanvases = canvas.Children.OfType<Canvas>().ToArray();
            var childCount = VisualTreeHelper.GetChildrenCount(canvas);

            if (!canvas.Equals(_InteractiveElementsRoot) && childCanvases.Length == childCount)
            {
                var currentChildren = canvas.Children;
                if (canvas.Parent is Canvas parentCanvas)
                {
                    // Copied to a list and cleared first because a WPF element can have only one
                    // parent. Each child must leave this canvas before it is added to the parent.
                    var movedChildren = currentChildren.Cast<Canvas>().ToList();

                    canvas.Children.Clear();
                    foreach (var child in movedChildren)
                    {
                        parentCanvas.Children.Add(child);
                    }
                    parentCanvas.Children.Remove(canvas);
                    _InteractiveElementCanvases.Remove(canvas);
                }
            }

            foreach (var child in childCanvases)
            {
                ThinOutAndJoinCanvases(child);
            }
        }

        /// <summary>
        /// Gives each canvas the smallest tab index among its direct hosts, so the canvas sorts
        /// correctly among its siblings. For example, hosts with 4, 2 and 7 give the canvas 2. A
        /// canvas with only sub-canvases keeps its current index.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleInvalidCastExceptionInForeachLoop")]
        private static void SetTabIndexesForCanvas(Canvas? canvas)
        {
            if (canvas?.Children == null)
            {
                return;
            }

            var childElements = canvas.Children.OfType<InteractiveElementHost>().ToArray();
            var childCanvases = canvas.Children.OfType<Canvas>().ToArray();

            if (childElements.Length > 0)
            {
                var minTabIndex = int.MaxValue;

                foreach (InteractiveElementHost child in childElements)
                {
                    minTabIndex = Math.Min(minTabIndex, KeyboardNavigation.GetTabIndex(child));
                }

                KeyboardNavigation.SetTabIndex(canvas, minTabIndex);
            }

            foreach (Canvas child in childCanvases)
            {
                SetTabIndexesForCanvas(child);
            }
        }

        /// <summary>
        /// Finds the canvas for an element's container. If none exists, it creates one with Local
        /// tab navigation, registers it, and recursively attaches it under its own container's
        /// canvas until it reaches a registered canvas such as the root.
        /// </summary>
        private Canvas GetInteractiveElementParentCanvas(Element.Element elem)
        {
            if (_InteractiveElementCanvases.TryGetValue(elem.ParentContainer.ID, out var parentCanvas))
            {
                return parentCanvas;
            }

            parentCanvas = new Canvas();
            KeyboardNavigation.SetTabNavigation(parentCanvas, KeyboardNavigationMode.Local);
            _InteractiveElementCanvases.Add(elem.ParentContainer.ID, parentCanvas);

            GetInteractiveElementParentCanvas(elem.ParentContainer).Children.Add(parentCanvas);

            return parentCanvas;
        }

        /// <summary>
        /// Walks upward, removing each empty canvas and its registration. It stops at the root, at
        /// a canvas that still has children, or at a canvas whose parent is not a canvas.
        /// </summary>
        private void CleanupEmptyInteractiveElementCanvases(Canvas? canvas)
        {
            while (true)
            {
                if (canvas == null)
                {
                    return;
                }

                if (canvas == _InteractiveElementsRoot || canvas.Children.Count > 0)
                {
                    return;
                }

                if (canvas.Parent is not Canvas parent)
                {
                    return;
                }

                parent.Children.Remove(canvas);
                _InteractiveElementCanvases.Remove(canvas);
                canvas = parent;
            }
        }

        /// <summary>
        /// Rebuilds the overlay in millimetre units: the caller's Overlay drawing first, then the
        /// page's own overlay on top.
        /// </summary>
        private void UpdateReportPageOverlayDrawing()
        {
            if (Page?.Report == null)
            {
                return;
            }

            var paper = new Rect(Page.PaperSize.AsMm);

            var drawing = new DrawingGroup();

            using (var dc = drawing.Open())
            {
                // The transparent paper rectangle makes the drawing's bounds cover the whole paper
                // even when the overlay content is smaller, so scaling and placement match the
                // background layer.
                dc.DrawRectangle(Brushes.Transparent, null, paper);
                dc.DrawDrawing(Overlay);

                Page.DoRenderOverlay(dc, _RenderOptions);
            }

            _ReportPageOverlayImage.ApplyDrawing(drawing);
        }

        /// <summary>
        /// Computes the scroll extent from the paper rectangle with margin, scaled and rotated by
        /// the same matrix the view uses. The element then fills whatever space it is offered.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (Page != null)
            {
                var paperRect = CalculatePaperRect(Page, EditorMode, Zoom, PaperSizeMargin);

                // For example, A4 at zoom 2 with a 10 mm margin gives 210 + 5 = 215 mm, about
                // 812.6 pixels, then 1625.2 pixels after the matrix scales it by two.
                var originalExtent = (Vector)paperRect.Item2.AsMm * PixelPerMillimeter;
                // The size is transformed as a vector, so the matrix's translation parts do not
                // affect the extent.
                var extent = (Size)_TransformRotationScale.Value.Transform(originalExtent);

                VerifyScrollData(availableSize, extent);
            }

            _ReportPageImage.Measure(availableSize);
            _ReportPageOverlayImage.Measure(availableSize);
            RootCanvas.Measure(availableSize);

            // An unbounded constraint returns Size.Empty instead of infinity, which layout does
            // not allow as a desired size.
            if (double.IsPositiveInfinity(availableSize.Width) || double.IsPositiveInfinity(availableSize.Height))
            {
                return Size.Empty;
            }

            return availableSize;
        }

        /// <summary>
        /// Places the page: _TranslationZero puts the page centre at the origin, _CenterOffset
        /// moves it to the middle of the scroll area, and _Translation, set in CoerceOffsets,
        /// subtracts the scroll offset. It then updates DrawingOffset and arranges the three
        /// layers.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Page != null)
            {
                VerifyScrollData(finalSize, _ScrollData.Extent);

                // scale × viewport / 2 equals half the larger of extent and viewport. For example,
                // viewport 800 with extent 1600 gives 800, and viewport 800 with extent 400 gives
                // 400.
                var scale = new Vector(Math.Max(1.0, _ScrollData.Extent.Width / _ScrollData.Viewport.Width), Math.Max(1.0, _ScrollData.Extent.Height / _ScrollData.Viewport.Height));
                _CenterOffset.X = scale.X * _ScrollData.Viewport.Width / 2.0;
                _CenterOffset.Y = scale.Y * _ScrollData.Viewport.Height / 2.0;

                var paper = new Rect((Size)((Vector)Page.PaperSize.AsMm * PixelPerMillimeter));

                _TranslationZero.X = -(paper.Width / 2.0);
                _TranslationZero.Y = -(paper.Height / 2.0);

                // Half of the margin is subtracted in unzoomed pixels. A 10 mm margin gives 5 mm,
                // about 18.9 pixels, matching the per-side margin CalculatePaperRect adds.
                var drawingOffset = _ScrollData.Offset - (Vector)PaperSizeMargin.AsMm / 2.0 * PixelPerMillimeter;
                var pageDrawingOffset = drawingOffset;

                if (EditorMode)
                {
                    // In editor mode, content outside the paper, such as header, footer or placed
                    // elements, widens the rectangle, so the pivot moves to that rectangle's
                    // centre.
                    var childRect = CalculateContentRect(Page, EditorMode);
                    var childLocation = (Vector)childRect.Item1.AsMm * PixelPerMillimeter;

                    var apparentSize = (Size)((Vector)childRect.Item2.AsMm * PixelPerMillimeter);

                    _TranslationZero.X = -(apparentSize.Width / 2.0) - childLocation.X;
                    _TranslationZero.Y = -(apparentSize.Height / 2.0) - childLocation.Y;

                    // The content origin is in unzoomed pixels, so it is scaled by zoom to match
                    // the screen offset.
                    drawingOffset.X += childLocation.X * Zoom;
                    drawingOffset.Y += childLocation.Y * Zoom;
                }

                // center small content horizontally
                if (_ScrollData.Viewport.Width > _ScrollData.Extent.Width)
                {
                    // For example, viewport 1000 with extent 600 shifts the offset by -200, so the
                    // page sits in the middle.
                    drawingOffset.X -= (_ScrollData.Viewport.Width - _ScrollData.Extent.Width) / 2.0;
                    pageDrawingOffset.X -= (_ScrollData.Viewport.Width - _ScrollData.Extent.Width) / 2.0;
                }

                // center small content vertically
                if (_ScrollData.Viewport.Height > _ScrollData.Extent.Height)
                {
                    drawingOffset.Y -= (_ScrollData.Viewport.Height - _ScrollData.Extent.Height) / 2.0;
                    pageDrawingOffset.Y -= (_ScrollData.Viewport.Height - _ScrollData.Extent.Height) / 2.0;
                }

                // The event fires only on a real change, which prevents repeated notifications
                // during layout passes that do not move the page.
                if (!AreClose(DrawingOffset, drawingOffset))
                {
                    DrawingOffset = drawingOffset;
                    PageDrawingOffset = pageDrawingOffset;
                    DrawingOffsetChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            // All three layers get the full element rectangle. The shared transform, not the
            // arrange rectangle, positions the page inside them.
            var finalRect = new Rect(finalSize);
            _ReportPageImage.Arrange(finalRect);
            _ReportPageImage.UpdateLayout();
            _ReportPageOverlayImage.Arrange(finalRect);
            _ReportPageOverlayImage.UpdateLayout();
            RootCanvas.Arrange(finalRect);
            RootCanvas.UpdateLayout();

            return finalSize;
        }

        /// <summary>
        /// Returns the paper rectangle in millimetres starting at the origin. In editor mode it is
        /// widened to include the global bounds of the header, the footer and each direct content
        /// child. For example, a child starting at x = -20 on A4 gives x = -20 and width 230.
        /// </summary>
        public static Tuple<UnitPoint, UnitSize> CalculateContentRect(Page? page, bool editorMode)
        {
            if (page == null)
            {
                return new Tuple<UnitPoint, UnitSize>(UnitPoint.Zero, UnitSize.Zero);
            }

            var paper = new Rect(page.PaperSize.AsMm);

            if (editorMode)
            {
                paper.Union(page.Header.GetBounds(BoundsReference.Global));
                paper.Union(page.Footer.GetBounds(BoundsReference.Global));

                foreach (var element in page.Content.Children)
                {
                    paper.Union(element.GetBounds(BoundsReference.Global));
                }
            }

            return new Tuple<UnitPoint, UnitSize>(new UnitPoint(paper.Location, PageUnit.Mm), new UnitSize(paper.Size, PageUnit.Mm));
        }

        /// <summary>
        /// Adds half the margin, divided by zoom, to each side of the content rectangle. With a 10
        /// mm margin at zoom 2, each side grows by 2.5 mm, which becomes 5 mm worth of pixels after
        /// zooming.
        /// </summary>
        public static Tuple<UnitPoint, UnitSize> CalculatePaperRect(Page? page, bool editorMode, double zoom, UnitSize paperSizeMargin)
        {
            if (page == null)
            {
                return new Tuple<UnitPoint, UnitSize>(UnitPoint.Zero, UnitSize.Zero);
            }

            var contentRect = CalculateContentRect(page, editorMode);
            var finalRect = new Rect(contentRect.Item1.AsMm, contentRect.Item2.AsMm);

            finalRect.Inflate(paperSizeMargin.AsMm.Width / 2.0 / zoom, paperSizeMargin.AsMm.Height / 2.0 / zoom);

            return new Tuple<UnitPoint, UnitSize>(new UnitPoint(finalRect.Location, PageUnit.Mm), new UnitSize(finalRect.Size, PageUnit.Mm));
        }

        /// <summary>
        /// Indices follow the AddVisualChild order in the constructor. Any other index throws.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return _ReportPageImage;
            }

            if (index == 1)
            {
                return RootCanvas;
            }

            if (index == 2)
            {
                return _ReportPageOverlayImage;
            }

            throw new IndexOutOfRangeException("Invalid index " + index + " for GetVisualChild(). Index has to be 0-3");
        }

        /// <summary>
        /// Returns the new start offset on one axis that brings the child into view with the least
        /// movement. It aligns the child's top when the child lies above the view and fits, keeps
        /// the view when neither edge is outside, and otherwise aligns the child's bottom. For
        /// example, view 100–300 and child 250–350 gives 150.
        /// </summary>
        private static double ComputeScrollOffsetWithMinimalScroll(double topView, double bottomView, double topChild, double bottomChild)
        {
            var onBeforeTop = LessThan(topChild, topView) && LessThan(bottomChild, bottomView);
            var onBeforeBottom = GreaterThan(bottomChild, bottomView) && GreaterThan(topChild, topView);
            // True when the child is larger than the viewport.
            // The branches below rely on this exact meaning.
            var exceedsViewPort = bottomChild - topChild > bottomView - topView;

            if (onBeforeTop && !exceedsViewPort)
            {
                return topChild;
            }

            if (onBeforeBottom && exceedsViewPort)
            {
                return topChild;
            }

            if (!onBeforeTop && !onBeforeBottom)
            {
                return topView;
            }

            return bottomChild - (bottomView - topView);
        }

        /// <summary>
        /// The 0.0001 tolerance makes rounding differences count as equal, so they do not trigger
        /// scrolling or relayout.
        /// </summary>
        private static bool LessThan(double value1, double value2)
        {
            return value1.IsLessThan(value2, 0.0001);
        }

        private static bool GreaterThan(double value1, double value2)
        {
            return value1.IsGreaterThan(value2, 0.0001);
        }

        private static bool AreClose(double value1, double value2)
        {
            return value1.IsEqualTo(value2, 0.0001);
        }

        private static bool AreClose(Size size1, Size size2)
        {
            return AreClose(size1.Width, size2.Width)
                   && AreClose(size1.Height, size2.Height);
        }

        private static bool AreClose(Vector vector1, Vector vector2)
        {
            return AreClose(vector1.X, vector2.X)
                   && AreClose(vector1.Y, vector2.Y);
        }

        /// <summary>
        /// Stores the new viewport and extent and keeps the view centre at the same relative
        /// position. It notifies the ScrollViewer when any value changed. An infinite viewport side
        /// is replaced by the extent, so that axis cannot scroll.
        /// </summary>
        private void VerifyScrollData(Size viewport, Size extent)
        {
            var unchanged = true;

            if (double.IsInfinity(viewport.Width))
            {
                viewport.Width = extent.Width;
            }

            if (double.IsInfinity(viewport.Height))
            {
                viewport.Height = extent.Height;
            }

            unchanged &= AreClose(viewport, _ScrollData.Viewport);
            unchanged &= AreClose(extent, _ScrollData.Extent);

            // Computed from the old values before they are overwritten. For example, extent 1000,
            // viewport 200 and offset 300 give a centre at 0.4. With a new extent of 2000, the
            // offset becomes 0.4 × 2000 − 100 = 700.
            var relativeScrollPosition = new Vector((_ScrollData.Offset.X + _ScrollData.Viewport.Width / 2.0) / _ScrollData.Extent.Width, (_ScrollData.Offset.Y + _ScrollData.Viewport.Height / 2.0) / _ScrollData.Extent.Height);

            _ScrollData.Viewport = viewport;
            _ScrollData.Extent = extent;

            // On the first pass all stored sizes are zero, so the ratio is 0/0 = NaN and the
            // offset is left as it is.
            if (!double.IsNaN(relativeScrollPosition.X) && !double.IsNaN(relativeScrollPosition.Y))
            {
                unchanged &= CoerceOffsets(relativeScrollPosition);
            }

            unchanged &= AreClose(_ScrollData.Offset, DrawingOffset);

            // InvalidateScrollInfo makes the ScrollViewer read the extent, viewport and offset
            // again and update its scrollbars.
            if (_ScrollData.ScrollOwner != null && !unchanged)
            {
                _ScrollData.ScrollOwner.InvalidateScrollInfo();
            }
        }

        /// <summary>
        /// Turns a relative centre back into a clamped offset and writes it to both the scroll data
        /// and _Translation. It returns true when the offset did not change within tolerance.
        /// </summary>
        private bool CoerceOffsets(Vector relativeScrollPosition)
        {
            var newOffset = new Vector(CoerceOffset(
                                               relativeScrollPosition.X * _ScrollData.Extent.Width - _ScrollData.Viewport.Width / 2.0,
                                               _ScrollData.Extent.Width,
                                               _ScrollData.Viewport.Width
                                       ),
                    CoerceOffset(
                            relativeScrollPosition.Y * _ScrollData.Extent.Height - _ScrollData.Viewport.Height / 2.0,
                            _ScrollData.Extent.Height,
                            _ScrollData.Viewport.Height
                    ));

            var result = AreClose(_ScrollData.Offset, newOffset);

            if (!double.IsNaN(newOffset.X) && !double.IsNaN(newOffset.Y))
            {
                _ScrollData.Offset = newOffset;
                _Translation.X = -newOffset.X;
                _Translation.Y = -newOffset.Y;
            }

            return result;
        }

        /// <summary>
        /// Clamps to the range 0 to extent − viewport. When the viewport is larger, the result is
        /// 0. For example, extent 500, viewport 800 and offset 50 give -300, which becomes 0.
        /// </summary>
        private static double CoerceOffset(double offset, double extent, double viewport)
        {
            if (offset > extent - viewport)
            {
                offset = extent - viewport;
            }

            return Math.Max(offset, 0);
        }

        /// <summary>
        /// Only unsubscribes from the page and clears Page, which turns later Refresh and layout
        /// calls into no-ops. Visual children and hosts stay in place.
        /// </summary>
        public virtual void Dispose()
        {
            if (Page != null)
            {
                Page.Disposed -= Page_Disposed;
            }

            Page = null;
        }

        #region IScrollInfo members

        bool IScrollInfo.CanHorizontallyScroll
        {
            get
            {
                return _ScrollData.CanHorizontallyScroll;
            }
            set
            {
                if (_ScrollData.CanHorizontallyScroll == value)
                    return;

                _ScrollData.CanHorizontallyScroll = value;
                // A change of scroll ability affects the scroll data, so measure runs again to
                // rebuild it.
                InvalidateMeasure();
            }
        }

        bool IScrollInfo.CanVerticallyScroll
        {
            get
            {
                return _ScrollData.CanVerticallyScroll;
            }
            set
            {
                if (_ScrollData.CanVerticallyScroll == value)
                    return;

                _ScrollData.CanVerticallyScroll = value;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// The ScrollViewer sets itself here. VerifyScrollData calls InvalidateScrollInfo on it.
        /// </summary>
        ScrollViewer IScrollInfo.ScrollOwner
        {
            get { return _ScrollData.ScrollOwner; }
            set { _ScrollData.ScrollOwner = value; }
        }

        double IScrollInfo.ExtentHeight
        {
            get { return _ScrollData.Extent.Height; }
        }

        double IScrollInfo.ExtentWidth
        {
            get { return _ScrollData.Extent.Width; }
        }

        double IScrollInfo.HorizontalOffset
        {
            get { return _ScrollData.Offset.X; }
        }

        double IScrollInfo.VerticalOffset
        {
            get { return _ScrollData.Offset.Y; }
        }

        double IScrollInfo.ViewportHeight
        {
            get { return _ScrollData.Viewport.Height; }
        }

        double IScrollInfo.ViewportWidth
        {
            get { return _ScrollData.Viewport.Width; }
        }

        /// <summary>
        /// Every line, wheel and page command goes through Set*Offset, which does the clamping.
        /// </summary>
        void IScrollInfo.LineDown()
        {
            ((IScrollInfo)this).SetVerticalOffset(((IScrollInfo)this).VerticalOffset + ScrollLineStep);
        }

        void IScrollInfo.LineLeft()
        {
            ((IScrollInfo)this).SetHorizontalOffset(((IScrollInfo)this).HorizontalOffset - ScrollLineStep);
        }

        void IScrollInfo.LineRight()
        {
            ((IScrollInfo)this).SetHorizontalOffset(((IScrollInfo)this).HorizontalOffset + ScrollLineStep);
        }

        void IScrollInfo.LineUp()
        {
            ((IScrollInfo)this).SetVerticalOffset(((IScrollInfo)this).VerticalOffset - ScrollLineStep);
        }

        /// <summary>
        /// Called when a descendant asks to be brought into view. It scrolls minimally on each axis
        /// and returns the part of the rectangle that is now visible, in viewport coordinates. It
        /// returns an empty rectangle for this element itself, for non-descendants or for empty
        /// input.
        /// </summary>
        Rect IScrollInfo.MakeVisible(Visual visual, Rect rectangle)
        {
            if (rectangle.IsEmpty
                || visual == null
                || visual == this
                || !IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            // Moves the rectangle from the descendant's coordinates into this element's
            // coordinates.
            rectangle = visual.TransformToAncestor(this).TransformBounds(rectangle);

            if (rectangle.IsEmpty)
            {
                return rectangle;
            }

            IScrollInfo scrollInfo = this;
            var currentViewPort = new Rect(scrollInfo.HorizontalOffset, scrollInfo.VerticalOffset, scrollInfo.ViewportWidth, scrollInfo.ViewportHeight);

            // Translate the rectangle bounds into a viewport-relative coordinate space.
            rectangle.X += currentViewPort.X;
            rectangle.Y += currentViewPort.Y;

            var newHorizontalOffset = ComputeScrollOffsetWithMinimalScroll(
                    currentViewPort.Left,
                    currentViewPort.Right,
                    rectangle.Left,
                    rectangle.Right
            );

            var newVerticalOffset = ComputeScrollOffsetWithMinimalScroll(
                    currentViewPort.Top,
                    currentViewPort.Bottom,
                    rectangle.Top,
                    rectangle.Bottom
            );

            // These calls only update offsets and request arrange. _Translation changes in the
            // next arrange pass.
            scrollInfo.SetHorizontalOffset(newHorizontalOffset);
            scrollInfo.SetVerticalOffset(newVerticalOffset);

            // The viewport is moved to the new offsets so the intersection below uses the position
            // after scrolling.
            currentViewPort.X = newHorizontalOffset;
            currentViewPort.Y = newVerticalOffset;

            // Transform to child coordinate space by clipping what is outside the viewport
            // and then shifting into child space.

            rectangle.Intersect(currentViewPort);

            if (rectangle.IsEmpty)
            {
                return rectangle;
            }

            rectangle.X -= currentViewPort.X;
            rectangle.Y -= currentViewPort.Y;

            return rectangle;
        }

        void IScrollInfo.MouseWheelDown()
        {
            ((IScrollInfo)this).SetVerticalOffset(((IScrollInfo)this).VerticalOffset + ScrollWheelStep);
        }

        void IScrollInfo.MouseWheelLeft()
        {
            ((IScrollInfo)this).SetHorizontalOffset(((IScrollInfo)this).HorizontalOffset - ScrollWheelStep);
        }

        void IScrollInfo.MouseWheelRight()
        {
            ((IScrollInfo)this).SetHorizontalOffset(((IScrollInfo)this).HorizontalOffset + ScrollWheelStep);
        }

        void IScrollInfo.MouseWheelUp()
        {
            ((IScrollInfo)this).SetVerticalOffset(((IScrollInfo)this).VerticalOffset - ScrollWheelStep);
        }

        /// <summary>
        /// Page commands move by one full viewport size on their axis.
        /// </summary>
        void IScrollInfo.PageDown()
        {
            ((IScrollInfo)this).SetVerticalOffset(((IScrollInfo)this).VerticalOffset + _ScrollData.Viewport.Height);
        }

        void IScrollInfo.PageLeft()
        {
            ((IScrollInfo)this).SetHorizontalOffset(((IScrollInfo)this).HorizontalOffset - _ScrollData.Viewport.Width);
        }

        void IScrollInfo.PageRight()
        {
            ((IScrollInfo)this).SetHorizontalOffset(((IScrollInfo)this).HorizontalOffset + _ScrollData.Viewport.Width);
        }

        void IScrollInfo.PageUp()
        {
            ((IScrollInfo)this).SetVerticalOffset(((IScrollInfo)this).VerticalOffset - _ScrollData.Viewport.Height);
        }

        /// <summary>
        /// Clamps the offset to 0 through extent − viewport, and forces 0 when the content fits. It
        /// then invalidates only arrange, because ArrangeOverride applies the offset through
        /// VerifyScrollData. For example, extent 1000, viewport 400 and a request of 700 give 600.
        /// </summary>
        void IScrollInfo.SetHorizontalOffset(double offset)
        {
            if (offset < 0 || _ScrollData.Viewport.Width >= _ScrollData.Extent.Width)
            {
                offset = 0;
            }
            else
            {
                if (offset + _ScrollData.Viewport.Width >= _ScrollData.Extent.Width)
                {
                    offset = _ScrollData.Extent.Width - _ScrollData.Viewport.Width;
                }
            }

            if (AreClose(_ScrollData.Offset.X, offset))
            {
                return;
            }

            _ScrollData.Offset.X = offset;
            InvalidateArrange();
        }

        void IScrollInfo.SetVerticalOffset(double offset)
        {
            if (offset < 0 || _ScrollData.Viewport.Height >= _ScrollData.Extent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + _ScrollData.Viewport.Height >= _ScrollData.Extent.Height)
                {
                    offset = _ScrollData.Extent.Height - _ScrollData.Viewport.Height;
                }
            }

            if (AreClose(_ScrollData.Offset.Y, offset))
            {
                return;
            }

            _ScrollData.Offset.Y = offset;
            InvalidateArrange();
        }

        #endregion

        /// <summary>
        /// Holds one drawing layer. ApplyDrawing fills _FinalDrawing in pixels, and
        /// UpdateRenderDrawing wraps it with the clip, the shared view transform, the paper
        /// background and an optional border. Turning off hit testing lets mouse input reach
        /// controls in layers beneath it.
        /// </summary>
        private class DrawingHost : FrameworkElement
        {
            private readonly Transform _Transform;

            private readonly DrawingGroup _FinalDrawing = new DrawingGroup();
            private readonly DrawingGroup _RenderDrawing = new DrawingGroup();

            private readonly RectangleGeometry _ClipGeometry = new RectangleGeometry();
            /// <summary>
            /// The thickness is divided by zoom in ApplyZoom, and the shared transform multiplies
            /// it back, so the border keeps the same screen thickness at every zoom.
            /// </summary>
            private readonly Pen _BorderPen = new Pen(new SolidColorBrush(Color.FromArgb(0xFF, 0x6E, 0x6E, 0x6E)), MillimeterPerPixel);
            /// <summary>
            /// Starting guidelines. ApplyZoom replaces them with values derived from the paper
            /// edges.
            /// </summary>
            private readonly GuidelineSet _BorderGuidelineSet = new GuidelineSet(
                    new[]
                    {
                            0.0,
                            1.0
                    },
                    new[]
                    {
                            0.0,
                            1.0
                    });

            /// <summary>
            /// Starts at 0, so the first ApplyZoom with any nonzero zoom does not return early.
            /// </summary>
            private double _Zoom;
            private bool _RenderBorder;
            private Rect _PaperSize;

            public DrawingHost(Transform transform, Rect paperSize, bool renderBorder)
            {
                _Transform = transform;
                _RenderBorder = renderBorder;

                PaperSize = paperSize;

                AllowDrop = true;
                IsHitTestVisible = false;
            }

            /// <summary>
            /// Setting the paper size resizes the clip from the current actual size, which is zero
            /// before the first layout, and rebuilds the render drawing.
            /// </summary>
            public Rect PaperSize
            {
                private get
                {
                    return _PaperSize;
                }
                set
                {
                    _PaperSize = value;
                    // The clip extends one pixel past each edge so the border stroke on the paper
                    // edge is not cut off.
                    _ClipGeometry.Rect = new Rect(-1.0, -1.0, ActualWidth + 2.0, ActualHeight + 2.0);
                    UpdateRenderDrawing();
                }
            }

            public bool RenderBorder
            {
                get
                {
                    return _RenderBorder;
                }
                set
                {
                    _RenderBorder = value;
                    UpdateRenderDrawing();
                }
            }

            /// <summary>
            /// Scales the border pen inversely to zoom and moves the guidelines by half the pen
            /// thickness, so the border lines snap to device pixels.
            /// </summary>
            public void ApplyZoom(double zoom)
            {
                if (zoom.IsEqualTo(_Zoom, 1e-12))
                {
                    return;
                }

                _Zoom = zoom;
                _BorderPen.Thickness = MillimeterPerPixel / zoom;

                var offset = _BorderPen.Thickness / 2.0;

                _BorderGuidelineSet.GuidelinesX = new DoubleCollection(new[]
                                                                       {
                                                                               PaperSize.Left - offset,
                                                                               PaperSize.Right - offset
                                                                       });

                _BorderGuidelineSet.GuidelinesY = new DoubleCollection(new[]
                                                                       {
                                                                               PaperSize.Top + offset,
                                                                               PaperSize.Bottom + offset
                                                                       });
            }

            /// <summary>
            /// Returns the same instance every time, not a copy.
            /// </summary>
            public Drawing CreateFinalDrawing()
            {
                return _FinalDrawing;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                drawingContext.DrawDrawing(_RenderDrawing);
            }

            /// <summary>
            /// Rebuilt on every arrange so the clip follows the element's final size.
            /// </summary>
            protected override Size ArrangeOverride(Size finalSize)
            {
                _ClipGeometry.Rect = new Rect(-1.0, -1.0, finalSize.Width + 2.0, finalSize.Height + 2.0);

                return base.ArrangeOverride(finalSize);
            }

            /// <summary>
            /// Every Push is matched by a Pop: clip, transform and border guidelines stay open
            /// around the border, and the empty guideline set is closed right after the content.
            /// </summary>
            private void UpdateRenderDrawing()
            {
                using (var dc = _RenderDrawing.Open())
                {
                    dc.PushClip(_ClipGeometry);
                    // A transparent fill of the clip area makes the drawing's bounds span the
                    // whole element even when the page is smaller.
                    dc.DrawGeometry(Brushes.Transparent, null, _ClipGeometry);
                    dc.PushTransform(_Transform);
                    dc.PushGuidelineSet(_BorderGuidelineSet);
                    dc.DrawRectangle(RenderBorder ? Brushes.White : Brushes.Transparent, null, PaperSize);
                    // The empty guideline set keeps the page content from snapping to the border
                    // guidelines.
                    dc.PushGuidelineSet(new GuidelineSet());
                    dc.DrawDrawing(_FinalDrawing);
                    dc.Pop();

                    if (RenderBorder)
                    {
                        dc.DrawRectangle(null, _BorderPen, PaperSize);
                    }

                    dc.Pop();
                    dc.Pop();
                    dc.Pop();
                }
            }

            /// <summary>
            /// Replaces the content of _FinalDrawing with the given millimetre drawing scaled to
            /// pixels. A null drawing leaves it empty. The clip and render drawing are then rebuilt
            /// and a repaint is requested.
            /// </summary>
            public void ApplyDrawing(Drawing drawing)
            {
                using (var dc = _FinalDrawing.Open())
                {
                    if (drawing != null)
                    {
                        RenderOptions.SetBitmapScalingMode(drawing, BitmapScalingMode.HighQuality);
                        var scaling = new ScaleTransform(PixelPerMillimeter, PixelPerMillimeter);
                        // Frozen because this transform never changes after it is pushed.
                        scaling.Freeze();
                        dc.PushTransform(scaling);
                        dc.DrawDrawing(drawing);
                        dc.Pop();
                    }
                }

                _ClipGeometry.Rect = new Rect(-1.0, -1.0, ActualWidth + 1.0, ActualHeight + 1.0);
                UpdateRenderDrawing();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Hosts one interactive element's control. The content is created on the first Loaded
        /// event, and _IsNavigatedTo pairs each NavigateTo with one NavigateFrom across repeated
        /// load and unload.
        /// </summary>
        private class InteractiveElementHost : ContentPresenter
        {
            private readonly InteractiveElement _Element;
            /// <summary>
            /// Used only to create the first content. Later mode changes arrive through
            /// SetRenderMode.
            /// </summary>
            private readonly PageRenderMode _RenderMode;
            private bool _IsNavigatedTo;

            public InteractiveElementHost(InteractiveElement element, PageRenderMode renderMode)
            {
                _Element = element;
                _RenderMode = renderMode;
                Loaded += OnLoaded;
                Unloaded += OnUnloaded;
            }

            /// <summary>
            /// Skips elements that no longer belong to a page, and does not navigate again if the
            /// element is still navigated to from an earlier load.
            /// </summary>
            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                if (_Element.Page == null)
                {
                    return;
                }

                if (_IsNavigatedTo)
                {
                    return;
                }

                if (Content == null)
                {
                    Content = CreateContent(_Element, _RenderMode);
                }

                _IsNavigatedTo = true;

                (Content as INavigation)?.NavigateTo();
            }

            /// <summary>
            /// Only calls NavigateFrom after a matching NavigateTo, so an unload without a load
            /// does nothing.
            /// </summary>
            private void OnUnloaded(object sender, RoutedEventArgs e)
            {
                if (!_IsNavigatedTo)
                {
                    return;
                }

                _IsNavigatedTo = false;

                (Content as INavigation)?.NavigateFrom(true);
            }

            /// <summary>
            /// In thumbnail mode with a thumbnail available, the content is an image. Otherwise it
            /// is a view model. Any exception becomes a red text block with the message, so one
            /// failing element does not stop the page from showing.
            /// </summary>
            private static object CreateContent(InteractiveElement element, PageRenderMode renderMode)
            {
                try
                {
                    if (renderMode == PageRenderMode.Thumbnail && element.Thumbnail != null)
                    {
                        return new Image { Source = element.Thumbnail };
                    }

                    var vm = CreateViewModel(element);
                    SetRenderModeCore(vm, renderMode);

                    return vm;
                }
                catch (Exception exception)
                {
                    return new TextBlock
                           {
                                   Text = exception.Message,
                                   VerticalAlignment = VerticalAlignment.Center,
                                   Foreground = Brushes.Red,
                                   TextAlignment = TextAlignment.Center
                           };
                }
            }

            /// <summary>
            /// Needs an InteractivePresentationAttribute on the element's runtime type, naming a
            /// view model with a constructor that takes exactly that type. Otherwise it throws
            /// ArgumentException, which CreateContent catches.
            /// </summary>
            private static object CreateViewModel(InteractiveElement element)
            {
                var elementType = element.GetType();

                var viewModelCtor = elementType
                        .GetCustomAttribute<InteractivePresentationAttribute>()
                        ?.ViewModelType
                        ?.GetConstructor(new[] { elementType });

                return viewModelCtor?.Invoke(new object?[] { element }) ?? throw new ArgumentException("Could not construct view model for element ");
            }

            /// <summary>
            /// Has no effect until content exists, and none on image or text block content. Only
            /// editor view models take a render mode.
            /// </summary>
            public void SetRenderMode(PageRenderMode mode)
            {
                SetRenderModeCore(Content, mode);
            }

            private static void SetRenderModeCore(object target, PageRenderMode mode)
            {
                if (target is InteractiveElementEditorViewModelBase editorViewModel)
                {
                    editorViewModel.RenderMode = mode;
                }
            }

            /// <summary>
            /// Measures the child to the element's own size in pixels, taken from its transform
            /// size in millimetres, and ignores the constraint. Placement comes from the host's
            /// RenderTransform.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                var child = VisualTreeHelper.GetChildrenCount(this) > 0 ? (VisualTreeHelper.GetChild(this, 0) as UIElement) : null;

                if (child == null)
                {
                    // No child yet, for example before Loaded creates the content, so the host
                    // takes no space.
                    return default;
                }

                var size = new Size(_Element.Transform.Size.AsMm.Width * PixelPerMillimeter, _Element.Transform.Size.AsMm.Height * PixelPerMillimeter);
                child.Measure(size);

                return size;
            }

            /// <summary>
            /// Arranges the child at the element's pixel size at the origin, which matches the size
            /// reported in MeasureOverride.
            /// </summary>
            protected override Size ArrangeOverride(Size arrangeSize)
            {
                var child = VisualTreeHelper.GetChildrenCount(this) > 0 ? (VisualTreeHelper.GetChild(this, 0) as UIElement) : null;

                if (child == null)
                {
                    return arrangeSize;
                }

                var size = new Size(_Element.Transform.Size.AsMm.Width * PixelPerMillimeter, _Element.Transform.Size.AsMm.Height * PixelPerMillimeter);

                child.Arrange(new Rect(size));
                child.UpdateLayout();

                return size;
            }
        }

        /// <summary>
        /// Plain mutable fields. Offset is a field of struct type on a class, so the Set*Offset
        /// methods can assign Offset.X and Offset.Y in place.
        /// </summary>
        private class ScrollData
        {
            internal bool CanHorizontallyScroll;
            internal bool CanVerticallyScroll;
            internal Vector Offset;
            internal Size Extent;
            internal ScrollViewer ScrollOwner;
            internal Size Viewport;
        }
    }
}
