using System;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Element;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
    /// <summary>
    /// Notifies listeners about elements highlighted by measurement layers.
    /// </summary>
    public sealed class AmsElementHighlighter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AmsElementHighlighter"/> class.
        /// </summary>
        public AmsElementHighlighter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AmsElementHighlighter"/> class.
        /// </summary>
        /// <param name="highlightHandler">The handler.</param>
        public AmsElementHighlighter(EventHandler<AmsInfoEventArgs> highlightHandler)
        {
            // Subscribes the given handler immediately, so HasListener is true right after
            // construction unless the handler is null.
            HighlightedSearchCriteriaChanged += highlightHandler;
        }

        #region Methods

        /// <summary>
        /// Gets a value indicating whether this instance has listener.
        /// </summary>
        /// <value><c>true</c> if this instance has listener; otherwise, <c>false</c>.</value>
        public bool HasListener { get { return HighlightedSearchCriteriaChanged != null; } }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <param name="highlighted">The highlighted.</param>
        public void RaiseEvent(MultiDictionary<AmsLayer, Element.Element> highlighted)
        {
            // Without a subscriber no event args are created and nothing is raised; a null
            // dictionary is passed through unchanged.
            if (HighlightedSearchCriteriaChanged != null)
            {
                HighlightedSearchCriteriaChanged(this, new AmsInfoEventArgs(highlighted));
            }
        }

        /// <summary>
        /// Occurs when [highlighted search criteria changed].
        /// </summary>
        public event EventHandler<AmsInfoEventArgs> HighlightedSearchCriteriaChanged;

        /// <summary>
        /// Renders the measurement highlight onto the element.
        /// </summary>
        /// <param name="ctx">The ctx.</param>
        /// <param name="highlighted">The highlighted.</param>
        public static void DrawAmsLayerMarkerOnElements(DrawingContext ctx, MultiDictionary<AmsLayer, Element.Element> highlighted)
        {
            // A null map draws nothing, so callers may pass whatever the last event carried.
            if (highlighted == null)
            {
                return;
            }

            foreach (AmsLayer layer in highlighted.Keys)
            {
                // One pen and one brush per layer are shared by all of that layer's elements;
                // freezing them makes them read-only and cheaper to render.
                var highlightPen = new Pen(new SolidColorBrush(layer.Color), .5);
                highlightPen.Freeze();
                // The fill uses the layer color at 20% opacity so the element stays visible under
                // the marker.
                var backgaround = new SolidColorBrush(layer.Color) { Opacity = 0.2 };
                backgaround.Freeze();

                foreach (Element.Element element in highlighted[layer])
                {
                    var drawingGroup = new DrawingGroup();
                    using (var dc = drawingGroup.Open())
                    {
                        // Guidelines sit half a pen width past each bound edge, so with a 0.5 pen
                        // they are shifted by 0.25 to snap the outline to device pixels.
                        dc.PushGuidelineSet(new GuidelineSet(new double[] { element.ElementPath.Bounds.Left + highlightPen.Thickness / 2.0,
                                                                            element.ElementPath.Bounds.Right + highlightPen.Thickness / 2.0 },
                                                             new double[] { element.ElementPath.Bounds.Top + highlightPen.Thickness / 2.0,
                                                                            element.ElementPath.Bounds.Bottom + highlightPen.Thickness / 2.0 }));
                        dc.DrawGeometry(backgaround, highlightPen, element.ElementPath);
                        dc.Pop();
                    }

                    // An empty group means nothing was recorded, so no transform is set and
                    // nothing is drawn.
                    if (drawingGroup.Children.Count > 0)
                    {
                        // The geometry is recorded in element coordinates and moved into place by
                        // the element's global render transform.
                        drawingGroup.Transform = element.GlobalRenderTransform;
                        ctx.DrawDrawing(drawingGroup);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Event arguments carrying the highlighted elements per measurement layer.
    /// </summary>
    public class AmsInfoEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AmsInfoEventArgs"/> class.
        /// </summary>
        /// <param name="highlighted">The highlighted.</param>
        public AmsInfoEventArgs(MultiDictionary<AmsLayer, Element.Element> highlighted)
        {
            Highlighted = highlighted;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the highlighted elements.
        /// </summary>
        /// <value>The highlighted elements.</value>
        public MultiDictionary<AmsLayer, Element.Element> Highlighted { get; private set; }
        #endregion
    }
}
