/*
 * Hosts a page viewer for a plot detail view model and lets the user drag a mini map over it. It
 * turns the mouse wheel into zoom on the model, and on load passes the viewer's usable size and
 * tooltip manager to the model. The three mini map mouse handlers form one drag sequence: press
 * records the start point and captures the mouse, move offsets and clamps a TranslateTransform,
 * and release stores the final offset so the next drag continues from there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels;
using PageUnit = Zenlelio.WELVIREL.Globals.PageUnit;
using UnitValue = Zenlelio.WELVIREL.Globals.UnitValue;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Views {
    /// <summary>
    /// Interaction logic for PlotDetailView.xaml
    /// </summary>
    public partial class PlotDetailView : UserControl {
        /// <summary>
        /// Set by a press on the mini map and cleared on release; mouse moves only translate the
        /// map while it is true.
        /// </summary>
        private bool _IsDragging;
        /// <summary>
        /// (-1, -1) means "not yet computed"; the mini map's centre in the parent's coordinates is
        /// measured once, on the first press, and reused for every later clamp.
        /// </summary>
        private Point _CenterOfMiniMap = new Point(-1, -1);
        private Point _ClickPosition;
        /// <summary>
        /// Translation reached at the end of the previous drag, so a new drag adds its delta to it
        /// instead of jumping back to the origin.
        /// </summary>
        private Point _MiniMapPosition;

        public PlotDetailView() {
            InitializeComponent();
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            var pageModel = this.DataContext as PlotDetailViewModel;

            if(pageModel?.Page != null) {
                // Each wheel step adds Delta / 200 to the zoom, so a delta of 120 raises it by 0.6
                // and -120 lowers it by 0.6.
                pageModel.Zoom += e.Delta / 200.0;
            }

            // The event is handled even without a page, so the wheel never reaches an enclosing
            // scroll viewer.
            e.Handled = true;
        }

        private void PlotDetailView_Loaded(object sender, RoutedEventArgs e) {
            var model = this.DataContext as PlotDetailViewModel;
            if(model == null) return;

            // The viewer's rendered size minus the scroll bar it may show is multiplied by a fixed
            // factor and stored as millimetres.
            model.AvailableReportPageWidth = new UnitValue((this.WpfPageViewer.RenderSize.Width - SystemParameters.VerticalScrollBarWidth) * 0.26458333333333334, PageUnit.Mm);
            model.AvailableReportPageHeight = new UnitValue((this.WpfPageViewer.RenderSize.Height - SystemParameters.HorizontalScrollBarHeight) * 0.26458333333333334, PageUnit.Mm);
            model.TooltipService = this.WpfPageViewer?.TooltipManager;
        }

        private void MiniMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var map = sender as MiniMap;
            if(map != null) {
                // While the selection rectangle inside the map is being dragged, the press belongs
                // to it and the map itself stays put.
                if(!map.IsSelectionRectDragging) {
                    if(_CenterOfMiniMap.Equals(new Point(-1, -1))) {
                        _CenterOfMiniMap = MiniMap.TranslatePoint(new Point(MiniMap.ActualWidth / 2, MiniMap.ActualHeight / 2), this.Parent as UIElement);
                    }
                    _ClickPosition = e.GetPosition(this);
                    // Capturing the mouse keeps move and release events coming to the map even
                    // when the pointer leaves it mid drag.
                    map.CaptureMouse();
                    _IsDragging = true;
                }
                e.Handled = true;
            }
        }

        private void MiniMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            var map = sender as MiniMap;
            if(_IsDragging && map != null) {
                if(!map.IsSelectionRectDragging) {
                    _IsDragging = false;
                    map.ReleaseMouseCapture();
                    // The transform's current offset becomes the start for the next drag; if no
                    // transform was ever set, the stored position is left unchanged.
                    var translation = map.RenderTransform as TranslateTransform;
                    if(translation != null) {
                        _MiniMapPosition.X = translation.X;
                        _MiniMapPosition.Y = translation.Y;
                    }

                }
                e.Handled = true;
            }
        }

        private void MiniMap_MouseMove(object sender, MouseEventArgs e) {
            var map = sender as MiniMap;
            if(_IsDragging && map != null && !map.IsSelectionRectDragging) {
                var translation = map.RenderTransform as TranslateTransform;
                // The first drag creates the transform that later moves reuse.
                if(translation == null) {
                    translation = new TranslateTransform();
                    map.RenderTransform = translation;
                }
                var delta = e.GetPosition(this) - _ClickPosition;
                // X is the stored offset plus the drag delta, clamped so the map's centre stays at
                // least half its width plus a scroll bar width from both sides of this view.
                translation.X = System.Math.Min(this.Width - _CenterOfMiniMap.X - MiniMap.ActualWidth / 2 - SystemParameters.VerticalScrollBarWidth,
                                                System.Math.Max(-1 * _CenterOfMiniMap.X + MiniMap.ActualWidth / 2 + SystemParameters.VerticalScrollBarWidth,
                                                                _MiniMapPosition.X + delta.X));
                double parentDiff = 0.0;
                // When the view sits in a taller Grid, that extra height raises the lower bound of
                // the Y clamp.
                if(this.Parent is Grid) {
                    parentDiff = ((Grid)this.Parent).ActualHeight - this.ActualHeight;
                }
                translation.Y = System.Math.Min(this.Height - _CenterOfMiniMap.Y - MiniMap.ActualHeight / 2 - SystemParameters.HorizontalScrollBarHeight,
                                                System.Math.Max(-1 * _CenterOfMiniMap.Y + MiniMap.ActualHeight / 2 + SystemParameters.HorizontalScrollBarHeight + parentDiff,
                                                                _MiniMapPosition.Y + delta.Y));
            }
        }

        public void SetFocus() {
            this.WpfPageViewer.Focus();
        }

        public void Refresh() {
            var pageModel = this.DataContext as PlotDetailViewModel;
            if(pageModel?.HasDetailedView ?? false) {
                // The argument is true only when the base plot's first tab is selected; without a
                // base plot view model it is false.
                pageModel.UpdateDetailFormplot(pageModel.BasePlotViewModel?.SelectedTab == 0);
            }
        }
    }
}
