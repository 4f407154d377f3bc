/*
 * Draws two stacked horizontal bars that compare a current pair of limits, in the top half, with a
 * computed pair, in the bottom half. Setting any of the four nullable limit properties re-renders
 * the control, and so does a data context change. OnRender picks each bar's brush and x positions
 * from the values, then hands each bar to AddBar, which snaps it to whole pixels and skips it if
 * it would be empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JetBrains.Annotations;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Controls.Views {

    public partial class ControlChartLimitView : UserControl {

        #region fields

        /// <summary>
        /// Each limit is nullable, and null means the value is missing; AffectsRender makes any
        /// change re-run OnRender.
        /// </summary>
        public static readonly DependencyProperty StartCurrentProperty = DependencyProperty.Register("StartCurrent",
            typeof(double?),
            typeof(ControlChartLimitView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndCurrentProperty = DependencyProperty.Register("EndCurrent",
            typeof(double?),
            typeof(ControlChartLimitView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StartComputedProperty = DependencyProperty.Register("StartComputed",
            typeof(double?),
            typeof(ControlChartLimitView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndComputedProperty = DependencyProperty.Register("EndComputed",
            typeof(double?),
            typeof(ControlChartLimitView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region constructors

        public ControlChartLimitView() {
            InitializeComponent();

            // Redraws when the data context is replaced, even if no limit value itself changes.
            this.DataContextChanged += OnDataContextChanged;
        }

        #endregion

        #region properties

        public double? StartCurrent {
            get {
                return (double?) GetValue(StartCurrentProperty);
            }
            set {
                SetValue(StartCurrentProperty, value);
            }
        }

        public double? EndCurrent {
            get {
                return (double?) GetValue(EndCurrentProperty);
            }
            set {
                SetValue(EndCurrentProperty, value);
            }
        }

        public double? StartComputed {
            get {
                return (double?) GetValue(StartComputedProperty);
            }
            set {
                SetValue(StartComputedProperty, value);
            }
        }

        public double? EndComputed {
            get {
                return (double?) GetValue(EndComputedProperty);
            }
            set {
                SetValue(EndComputedProperty, value);
            }
        }

        #endregion

        #region methods

        private void OnDataContextChanged([NotNull] object sender, DependencyPropertyChangedEventArgs e) {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext) {
            base.OnRender(drawingContext);

            // Skips drawing when the control is under 10 pixels wide or when half the height
            // leaves no room after the vertical padding.
            if(ActualWidth.IsLessThan(10) || (0.5 * ActualHeight - this.Padding.Top - this.Padding.Bottom).IsLessThanOrEqualTo(0)) {
                return;
            }

            var width = ActualWidth;
            var height = ActualHeight;

            // Default bar width is 20 pixels, or half the width if that is narrower; for example,
            // width 30 gives 15, centered from 7.5 to 22.5. Both bars keep this centered layout
            // unless the comparison below rescales them.
            var barWidth = Math.Min(Math.Min(20, 0.5 * width), width);

            var startCurrent = this.StartCurrent;
            var endCurrent = this.EndCurrent;
            var startComputed = this.StartComputed;
            var endComputed = this.EndComputed;

            Brush brushCurrent = Brushes.LightGray;
            Brush brushComputed = Brushes.Gray;

            var currentStartPosition = 0.5 * (width - barWidth);
            var currentEndPosition = 0.5 * (width + barWidth);
            var currentTop = this.Padding.Top;

            var computedStartPostion = 0.5 * (width - barWidth);
            var computedEndPosition = 0.5 * (width + barWidth);
            // The computed bar starts at the vertical middle, so the two bars sit in separate
            // halves.
            var computedTop = 0.5 * height + this.Padding.Top;

            // Light gray marks missing limits; the computed bar stays gray if either computed
            // value exists.
            if(!startComputed.HasValue && !endComputed.HasValue) {
                brushComputed = Brushes.LightGray;
            }

            if(startCurrent.HasValue && endCurrent.HasValue) {

                brushCurrent = Brushes.Gray;

                var currentStartValue = startCurrent.Value;
                var currentEndValue = endCurrent.Value;
                // A missing computed start or end counts as 0 in the comparison.
                var computedStartValue = startComputed ?? 0;
                var computedEndValue = endComputed ?? 0;

                var currentDelta = currentEndValue - currentStartValue;
                var computedDelta = computedEndValue - computedStartValue;

                if(startComputed.HasValue || endComputed.HasValue) {
                    // Rescales only when the spans or the starts differ; identical limits keep
                    // both bars at the default centered width.
                    if(!currentDelta.IsEqualTo(computedDelta) || !currentStartValue.IsEqualTo(computedStartValue)) {

                        // The computed bar turns green when the current span is wider and red when
                        // it is narrower; equal spans with different starts stay gray.
                        if(currentDelta > computedDelta) {
                            brushComputed = PiWeb.UI.Colors.CommonColors.IconsGreenBrush;
                        } else if(currentDelta < computedDelta) {
                            brushComputed = PiWeb.UI.Colors.CommonColors.IconsRedBrush;
                        }

                        var actualStart = Math.Min(currentStartValue, computedStartValue);
                        var actualEnd = Math.Max(currentEndValue, computedEndValue);

                        // Maps both ranges onto one axis from the lowest start to the highest end,
                        // spread across the full width. For example, current 2..6 and computed
                        // 0..10 at width 100 give current 20..60 and computed 0..100, drawn red
                        // because 4 < 10.
                        currentStartPosition = (currentStartValue - actualStart) / (actualEnd - actualStart) * width;
                        currentEndPosition = (currentEndValue - actualStart) / (actualEnd - actualStart) * width;
                        computedStartPostion = (computedStartValue - actualStart) / (actualEnd - actualStart) * width;
                        computedEndPosition = (computedEndValue - actualStart) / (actualEnd - actualStart) * width;
                    }
                }
            }

            AddBar(drawingContext, currentStartPosition, currentTop, currentEndPosition, height, brushCurrent);
            AddBar(drawingContext, computedStartPostion, computedTop, computedEndPosition, height, brushComputed);
        }

        private void AddBar(DrawingContext drawingContext, double left, double top, double right, double height, Brush brush) {

            // Width is taken between floored edges so bars snap to whole pixels; a bar that floors
            // to zero width is not drawn.
            var actualWidth = Math.Floor(right) - Math.Floor(left);

            if(actualWidth.IsLessThanOrEqualTo(0) || height.IsLessThanOrEqualTo(0)) {
                return;
            }

            // Bar height is half the control minus the bottom padding, which keeps each bar inside
            // its half.
            var limitRect = new Rect(Math.Floor(left), Math.Floor(top), actualWidth, Math.Floor(0.5 * height - this.Padding.Bottom));

            drawingContext.DrawRectangle(brush, null, limitRect);
        }

        #endregion
    }
}
