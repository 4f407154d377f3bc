/*
 * Places an editing control over an element on a page viewer. Attach records the element and
 * viewer, adds the control to the viewer's layout root, sizes it, and subscribes to
 * DrawingOffsetChanged so the control follows scrolling. Detach reverses the add and the
 * subscription. The bounds come from the element's local size in millimetres and its transformed
 * centre, converted to pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Controls;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
    /// <summary>
    /// Base class for <see cref="IInplaceEditorProvider"/>.
    /// </summary>
    public abstract class InplaceEditor : UserControl
    {
        #region Construction
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InplaceEditor"/> class.
        /// </summary>
        protected InplaceEditor()
        {
            // LayoutRoot casts Content to Grid, so replacing Content with anything other than a
            // Grid makes LayoutRoot throw.
            Content = new Grid();
        }

        #endregion Construction

        /// <summary>
        /// Gets the page viewer.
        /// </summary>
        /// <value>The page viewer.</value>
        protected WpfPageViewer AttachedViewer { get; private set; }

        /// <summary>
        /// Gets the element.
        /// </summary>
        /// <value>The element.</value>
        public Element UnderlyingElement { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the value was changed.
        /// </summary>
        public abstract bool IsDirty { get; }

        protected Grid LayoutRoot
        {
            get { return (Grid)Content; }
        }

        public virtual void SetValueToUnderlyingElement() { }

        public virtual void Attach(WpfPageViewer viewer, Element underlyingElement)
        {
            UnderlyingElement = underlyingElement;
            AttachedViewer = viewer;
            AttachedViewer.LayoutRoot.Children.Add(this);
            // Runs only after both properties are set, because sizing needs the viewer and the
            // element.
            UpdateControlSize();
            viewer.DrawingOffsetChanged += Viewer_DrawingOffsetChanged;
        }

        public virtual void Detach()
        {
            // Requires a prior Attach; AttachedViewer is null before one.
            AttachedViewer.LayoutRoot.Children.Remove(this);
            AttachedViewer.DrawingOffsetChanged -= Viewer_DrawingOffsetChanged;
        }

        public virtual void Cut() { }

        public virtual void Copy() { }

        public virtual void Paste() { }

        private void Viewer_DrawingOffsetChanged(object sender, EventArgs e)
        {
            UpdateControlSize();
        }

        protected virtual void UpdateControlSize()
        {
            // Guards calls made before Attach.
            if (AttachedViewer == null) { return; }

            Rect bounds = CalculateControlBounds();

            Canvas.SetLeft(this, bounds.Left);
            Canvas.SetTop(this, bounds.Top);
            Width = bounds.Width;
            Height = bounds.Height;
        }

        protected virtual Rect CalculateControlBounds()
        {
            Rect elementBounds = UnderlyingElement.GetBounds(BoundsReference.Local);
            // Only the centre is transformed to global coordinates; the size stays the local one.
            // Example: local bounds at 0,0 sized 20×10 mm give centre 10,5. If that maps to 50,30,
            // the rectangle starts at 40,25 mm, and every value is divided by MmPerPixel.
            Point center = elementBounds.TopLeft + new Vector(elementBounds.Width / 2.0, elementBounds.Height / 2.0);
            center = UnderlyingElement.Element2Global(new UnitPoint(center, PageUnit.Mm)).AsMm;
            return new Rect(((center.X - elementBounds.Width / 2.0) / UnitPoint.MmPerPixel), ((center.Y - elementBounds.Height / 2.0) / UnitPoint.MmPerPixel),
                elementBounds.Width / UnitPoint.MmPerPixel, elementBounds.Height / UnitPoint.MmPerPixel);
        }
    }
}
