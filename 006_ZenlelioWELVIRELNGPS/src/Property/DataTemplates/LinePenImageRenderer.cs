/*
 * Draws a horizontal preview of a line pen across the element's vertical center. The
 * LinePenPreview property is registered with AffectsRender, so setting it triggers a redraw.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.DataTemplates
{
    public class LinePenImageRenderer : FrameworkElement
    {
        public static readonly DependencyProperty LinePenPreviewProperty = DependencyProperty.Register(nameof(LinePenPreview), typeof(LinePenStylePreviewModel), typeof(LinePenImageRenderer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public LinePenStylePreviewModel LinePenPreview
        {
            get { return (LinePenStylePreviewModel)GetValue(LinePenPreviewProperty); }
            set { SetValue(LinePenPreviewProperty, value); }
        }

        protected override void OnRender(DrawingContext context)
        {
            var linePenPreview = LinePenPreview;
            if (linePenPreview != null)
            {
                // An end that has a cap is inset by 10 to leave room for the cap shape. For
                // example, a width of 100 with both caps draws from 10 to 90.
                var startX = linePenPreview.StartCap != null ? 10 : 0;
                var endX = linePenPreview.EndCap != null ? ActualWidth - 10 : ActualWidth;

                var centerY = ActualHeight / 2;

                var pen = new Pen(new SolidColorBrush(linePenPreview.Model.Color), 3)
                {
                    DashStyle = PenStyle.CreateWpfDashStyle(linePenPreview.Model.DashStyle, 3)
                };
                

                // Clipping to RenderSize keeps caps and dashes from drawing outside the element's
                // bounds.
                context.PushClip(new RectangleGeometry(new Rect(new Point(), RenderSize)));
                // A guideline at centerY - 0.5 aligns the 3-wide pen to device pixels. The two Pop
                // calls below remove the guideline set first and then the clip.
                context.PushGuidelineSet(new GuidelineSet(null, new []{ centerY - 0.5 }));
                LineCap.DrawLineWithCap(context, pen, linePenPreview.StartCap, linePenPreview.EndCap, new Point(startX, centerY), new Point(endX, centerY));
                context.Pop();
                context.Pop();
            }
        }
    }
}
