/*
 * Controls one floating tooltip dialog for a page viewer and keeps the tooltips the user pinned,
 * stored per page and drawn into that page's render overlay. ShowTooltip reuses the current dialog
 * when it can, and otherwise replaces it at the same place. Pinning turns the dialog into an
 * element plus a connector line and hides the dialog. RenderPageOverlay is attached to a page's
 * RenderOverlay when that page gets pins, and is detached from the stored pages when the viewer
 * unloads or the whole set is replaced. A context menu removes the clicked pin or all pins of the
 * current page, each followed by a repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
    public class TooltipManager : ITooltipService
    {
        public class PinnedTooltip
        {
            public PinnedTooltip(Point lineStartPoint, Point lineEndPoint, TooltipShape tooltipShape, Element.Element tooltip, string tooltipTitle)
            {
                LineStartPoint = lineStartPoint;
                LineEndPoint = lineEndPoint;
                Tooltip = tooltip;
                TooltipTitle = tooltipTitle;
                TooltipShape = tooltipShape;
            }

            public Point LineStartPoint { get; }

            public Point LineEndPoint { get; }

            public Element.Element Tooltip { get; }

            public string TooltipTitle { get; }

            public TooltipShape TooltipShape { get; }

            /// <summary>
            /// Two pins are equal when both line points match, whatever their element, shape or
            /// title, so pinning again at the same points replaces the older entry.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is PinnedTooltip tooltip && tooltip.LineEndPoint == LineEndPoint && tooltip.LineStartPoint == LineStartPoint;
            }

            public override int GetHashCode()
            {
                return LineStartPoint.GetHashCode() ^ LineEndPoint.GetHashCode();
            }
        }

        private readonly WpfPageViewer _PageViewer;

        /// <summary>
        /// The single live dialog: it is replaced rather than duplicated, and it is null after the
        /// viewer unloads.
        /// </summary>
        private WpfTooltipDialog _Tooltip;

        /// <summary>
        /// Pins per page in drawing order; later entries are drawn on top and are found first by
        /// GetPinnedTooltip.
        /// </summary>
        private readonly Dictionary<Page, List<PinnedTooltip>> _PinnedTooltips = new Dictionary<Page, List<PinnedTooltip>>();

        private readonly ContextMenu _PopupMenu = new ContextMenu();

        private readonly MenuItem _RemoveInfoPopupMenuItem = new MenuItem();

        private readonly MenuItem _RemoveAllInfoPopupMenuItem = new MenuItem();

        public TooltipManager(WpfPageViewer pageViewer)
        {
            _PageViewer = pageViewer ?? throw new ArgumentNullException(nameof(pageViewer));

            _PageViewer.Unloaded += (sender, args) =>
            {
                // Handlers are detached from every stored page so those pages stop drawing pins
                // after unload.
                foreach (var page in _PinnedTooltips.Keys)
                {
                    page.RenderOverlay -= RenderPageOverlay;
                }

                // Clearing the field before Close makes the next ShowTooltip build a fresh dialog.
                var tooltip = _Tooltip;
                _Tooltip = null;

                tooltip?.Close();
            };

            // Both items are added here, but ShowPinnedTooltipPopup rebuilds the item list each
            // time it opens.
            _PopupMenu.Items.Add(_RemoveInfoPopupMenuItem);
            _PopupMenu.Items.Add(_RemoveAllInfoPopupMenuItem);
            _RemoveInfoPopupMenuItem.Header = ResourceHelper.Get<TooltipManager>("RemoveInfo");
            _RemoveInfoPopupMenuItem.Click += RemoveInfoItemClick;
            _RemoveAllInfoPopupMenuItem.Header = ResourceHelper.Get<TooltipManager>("RemoveAllInfo");
            _RemoveAllInfoPopupMenuItem.Click += RemoveAllInfoItemClick;
            _PopupMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
        }

        public void ShowTooltip(ElementTooltip tooltip, TooltipShape tooltipShape, TooltipPointDetermination tooltipPointDetermination)
        {
            if (tooltip == null)
                return;

            var previousTooltip = _Tooltip;
            // Visibility is captured before any replacement, because the positioning below depends
            // on the old dialog's state.
            var previousVisible = previousTooltip != null && previousTooltip.Visibility == Visibility.Visible;

            // Create new tooltip if required.
            if (_Tooltip == null || !_Tooltip.IsReusableFor(tooltip))
            {
                // A replacement dialog starts hidden and takes over the previous dialog's
                // position, so the tooltip does not jump; the old dialog is then closed and told
                // that its location changed.
                _Tooltip = new WpfTooltipDialog(tooltip, tooltipShape)
                {
                    PageViewerControl = _PageViewer,
                    Visibility = Visibility.Hidden,
                };
                ParentWindowHelper.FindAndSetOwnerWindow(_Tooltip, _PageViewer);
                _Tooltip.Pinned += Tooltip_Pinned;

                if (previousTooltip != null)
                {
                    _Tooltip.Left = previousTooltip.Left;
                    _Tooltip.Top = previousTooltip.Top;

                    previousTooltip.Close();
                    previousTooltip.OnDialogLocationChanged();
                }
            }
            else
            {
                _Tooltip.Reinitialize(tooltip, tooltipShape);
            }

            _Tooltip.TooltipPointDetermination = tooltipPointDetermination;
            // Only a tooltip that was not already showing is placed at the mouse, after converting
            // screen pixels to DIPs. Example: a cursor at DIP (500, 300) puts the dialog at (520,
            // 260).
            if (!previousVisible)
            {
                var mousePosition = System.Windows.Forms.Control.MousePosition;
                var point = Globals.Globals.PixelToDip(new Point(mousePosition.X, mousePosition.Y));
                _Tooltip.Left = point.X + 20;
                _Tooltip.Top = point.Y - 40;
            }

            _Tooltip.Visibility = Visibility.Visible;
            _Tooltip.OnDialogLocationChanged();
        }

        /// <summary>
        /// Hit-tests the current page's pins by their global bounds in mm. FindLast returns the
        /// most recently added match, which is the one drawn on top; the result is null when the
        /// page has no pins or none contains the point.
        /// </summary>
        public PinnedTooltip GetPinnedTooltip(UnitPoint pt)
        {
            return GetPinnedTooltips(_PageViewer.Page).IsEmpty() ? null : _PinnedTooltips[_PageViewer.Page].FindLast(tooltip => tooltip.Tooltip.GetBounds(BoundsReference.Global).Contains(pt.AsMm));
        }

        /// <summary>
        /// Does nothing when the current page has no pins. The single-remove item is shown only
        /// when a pin was hit, and its Tag carries that pin to the click handler.
        /// </summary>
        public void ShowPinnedTooltipPopup(PinnedTooltip tooltip)
        {
            if (GetPinnedTooltips(_PageViewer.Page).IsEmpty())
                return;

            _PopupMenu.Items.Clear();
            if (tooltip != null)
            {
                _PopupMenu.Items.Add(_RemoveInfoPopupMenuItem);
                _RemoveInfoPopupMenuItem.Tag = tooltip;
            }

            _PopupMenu.Items.Add(_RemoveAllInfoPopupMenuItem);
            _PopupMenu.IsOpen = true;
        }

        private void RemoveInfoItemClick(object sender, RoutedEventArgs e)
        {
            // Ignores the click if the Tag holds no pin or the pin is no longer on the current
            // page, for example after a remove-all.
            if (!((e.Source as MenuItem)?.Tag is PinnedTooltip tooltip) || !GetPinnedTooltips(_PageViewer.Page).Contains(tooltip))
                return;

            _PinnedTooltips[_PageViewer.Page].Remove(tooltip);
            _PageViewer.Repaint();
        }

        private void RemoveAllInfoItemClick(object sender, RoutedEventArgs e)
        {
            RemovePinnedTooltips();
            _PageViewer.Repaint();
        }

        private void Tooltip_Pinned(object sender, EventArgs e)
        {
            if (!(sender is WpfTooltipDialog tooltip))
                return;

            // Removing before adding keeps exactly one overlay handler on the page however often
            // pinning happens.
            _PageViewer.Page.RenderOverlay -= RenderPageOverlay;
            _PageViewer.Page.RenderOverlay += RenderPageOverlay;

            if (!_PinnedTooltips.ContainsKey(_PageViewer.Page))
                _PinnedTooltips[_PageViewer.Page] = new List<PinnedTooltip>();

            var elementTooltip = tooltip.CreateElement();

            // Joins the content of all title values with no separator; a missing title gives an
            // empty string.
            var tooltipTitle = string.Join("", tooltip.TooltipViewModel.Title?.Values.Select((ITooltipValueViewModel valueModel) => valueModel.Content) ?? new List<string>());
            // The dialog's tooltip point becomes the line start and its anchor becomes the line
            // end.
            var pinnedTooltip = new PinnedTooltip(tooltip.TooltipPoint, tooltip.TooltipAnchor, tooltip.TooltipShape, elementTooltip, tooltipTitle);

            // An equal pin (same line points) is removed first, so re-pinning moves it to the end
            // of the list and on top.
            if (_PinnedTooltips[_PageViewer.Page].Contains(pinnedTooltip))
                _PinnedTooltips[_PageViewer.Page].Remove(pinnedTooltip);

            _PinnedTooltips[_PageViewer.Page].Add(pinnedTooltip);
            tooltip.Visibility = Visibility.Hidden;
            _PageViewer.Repaint();
        }

        public void RemovePinnedTooltips()
        {
            RemovePinnedTooltips(_PageViewer.Page);
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes by the caller affect what is drawn.
        /// </summary>
        public Dictionary<Page, List<PinnedTooltip>> GetAllPinnedTooltips()
        {
            return _PinnedTooltips;
        }

        /// <summary>
        /// A null or unknown page yields a new empty list, so callers can enumerate without checks.
        /// </summary>
        public IEnumerable<PinnedTooltip> GetPinnedTooltips(Page page)
        {
            if (page == null || !_PinnedTooltips.ContainsKey(page))
                return new List<PinnedTooltip>();

            return _PinnedTooltips[page];
        }

        public void SetAllPinnedTooltips(Dictionary<Page, List<PinnedTooltip>> tooltips)
        {
            foreach (var page in _PinnedTooltips.Keys)
                page.RenderOverlay -= RenderPageOverlay;

            // The copy matters when the caller passes the dictionary from GetAllPinnedTooltips: it
            // is the same object, and the Clear below would otherwise empty it before it is read.
            if (tooltips != null)
                tooltips = new Dictionary<Page, List<PinnedTooltip>>(tooltips);

            _PinnedTooltips.Clear();

            if (tooltips == null)
                return;

            foreach (var page in tooltips.Keys)
            {
                // Each list is copied as well, and each page gets the overlay handler.
                _PinnedTooltips[page] = new List<PinnedTooltip>(tooltips[page]);
                page.RenderOverlay += RenderPageOverlay;
            }
        }

        /// <summary>
        /// Refreshes the live dialog's location on the viewer's thread, then draws the pins of the
        /// page that raised the overlay.
        /// </summary>
        private void RenderPageOverlay(object sender, RenderedEventArgs e)
        {
            GetThreadSafe_PageViewerRotationAngle();
            RenderTooltips(sender, e);
        }

        private void GetThreadSafe_PageViewerRotationAngle()
        {
            // When called off the UI thread, the method re-invokes itself synchronously on the
            // viewer's dispatcher and returns.
            if (_PageViewer.Dispatcher.Thread != Thread.CurrentThread)
            {
                _PageViewer.Dispatcher.Invoke(GetThreadSafe_PageViewerRotationAngle, DispatcherPriority.Normal);
                return;
            }

            _Tooltip?.OnDialogLocationChanged();
        }

        private void RenderTooltips(object sender, RenderedEventArgs e)
        {
            // Drawing must happen on the drawing context's dispatcher thread; otherwise the call
            // is marshalled there synchronously with the same arguments.
            if (e.DrawingContext.Dispatcher.Thread != Thread.CurrentThread)
            {
                e.DrawingContext.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object, RenderedEventArgs>(RenderTooltips), sender, e);
                return;
            }

            var page = (Page)sender;
            if (!_PinnedTooltips.ContainsKey(page))
                return;

            // One frozen pen and one frozen brush serve every pin in this pass: an outline 0.125 ×
            // 3.175 (about 0.397) thick and a fill of the frame colour at 20 % opacity.
            var shapePen = new Pen(SystemColors.WindowFrameBrush, 0.125 * 3.175);
            shapePen.Freeze();

            var shapeBrush = new SolidColorBrush(SystemColors.WindowFrameBrush.Color) { Opacity = 0.2 };
            shapeBrush.Freeze();

            foreach (var tooltip in _PinnedTooltips[page])
            {
                var endPoint = tooltip.LineEndPoint;
                var startPoint = tooltip.LineStartPoint;

                if (tooltip.TooltipShape != null)
                {
                    var shape = tooltip.TooltipShape.GetOutline(1);
                    var bounds = shape.Bounds;

                    // adjust the bounds to hit the pixels
                    e.DrawingContext.PushGuidelineSet(new GuidelineSet(
                        new[] { bounds.Left - shapePen.Thickness / 2.0f, bounds.Right - shapePen.Thickness / 2.0f },
                        new[] { bounds.Top - shapePen.Thickness / 2.0f, bounds.Bottom - shapePen.Thickness / 2.0f }
                        ));
                    e.DrawingContext.DrawGeometry(shapeBrush, shapePen, shape);
                    e.DrawingContext.Pop();
                    if (bounds.Width.IsEqualTo(bounds.Height))
                    {
                        // Only a circular shape can use the radius
                        var start2EndOffset = startPoint - endPoint;
                        // Moves the start point toward the end by the radius, so the line begins
                        // on the circle's edge. Example: start (0, 0), end (10, 0) and width 4
                        // give a normalized offset of (−1, 0) and a new start of (2, 0).
                        start2EndOffset.Normalize();
                        startPoint -= start2EndOffset * bounds.Width / 2.0f;
                    }
                }

                // The connector is drawn after the shape and before the element, so the element
                // paints over the line. The pen width is 2 × 25.4 / 96, about 0.53.
                e.DrawingContext.DrawLine(new Pen(SystemColors.WindowFrameBrush, 2 * 25.4 / 96), startPoint, endPoint);
                tooltip.Tooltip.Render(e.DrawingContext, e.RenderOptions);
            }
        }

        public bool TooltipActive { get; set; }

        public void HideTooltip()
        {
            // Hiding is queued through the dialog's dispatcher; without a dialog nothing happens.
            _Tooltip?.Dispatcher.CheckBeginInvokeOnUI(() =>
            {
                _Tooltip.Visibility = Visibility.Hidden;
                _Tooltip.OnDialogLocationChanged();
            });
        }

        public void RemoveAllPinnedTooltips()
        {
            // Only the dictionary is emptied. The pages keep their overlay handler, which then
            // returns early because the page is no longer a key.
            _PinnedTooltips.Clear();
        }

        /// <summary>
        /// Empties the lists of the given pages but keeps their keys and overlay handlers. A null
        /// array or an empty store returns at once.
        /// </summary>
        public void RemovePinnedTooltips(params Page [] pages)
        {
            if (pages == null || _PinnedTooltips.IsEmpty())
                return;

            foreach (var page in pages)
            {
                if (_PinnedTooltips.ContainsKey(page))
                    _PinnedTooltips[page].Clear();
            }
        }
    }
}
