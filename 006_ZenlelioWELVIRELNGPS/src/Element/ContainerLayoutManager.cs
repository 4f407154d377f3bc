/*
 * Keeps one current layout for a container, built from a LayoutDefinition through an
 * ILayoutProvider or supplied directly. On each swap it unsubscribes from the old layout's
 * LayoutChanged, subscribes to the new one's, and forwards every such event to the owner's
 * callback. Invalidate and perform calls pass through to the current layout and do nothing when
 * there is none.
 */
using System;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Layout;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    internal class ContainerLayoutManager : ILayout
    {
        public delegate void LayoutChangedHandler();

        private readonly ILayoutProvider _LayoutProvider;
        private readonly ILayoutContainer _LayoutContainer;
        private readonly LayoutChangedHandler _LayoutChangedHandler;

        public Layout.Layout CurrentLayout { get; private set; }
        public LayoutDefinition CurrentLayoutDefinition { get; private set; }

        /// <summary>
        /// A DefaultLayoutHandler counts as no layout here and in LayoutRect.
        /// </summary>
        public bool HasLayout => CurrentLayout != null && !(CurrentLayout is DefaultLayoutHandler);

        public ContainerLayoutManager(ILayoutProvider layoutProvider, ILayoutContainer layoutContainer, LayoutChangedHandler layoutChangedHandler)
        {
            _LayoutProvider = layoutProvider;
            _LayoutContainer = layoutContainer;
            _LayoutChangedHandler = layoutChangedHandler;
        }

        public void SetLayout(LayoutDefinition layoutDefinition)
        {
            // Setting the definition must come after SetLayout(layout), because that overload
            // resets CurrentLayoutDefinition to null.
            Layout.Layout layout = layoutDefinition == null ? null : _LayoutProvider.CreateLayout(_LayoutContainer, layoutDefinition);
            SetLayout(layout);
            CurrentLayoutDefinition = layoutDefinition;
        }

        public void SetLayout(Layout.Layout layout)
        {
            CurrentLayoutDefinition = null;
            if (CurrentLayout != null)
            {
                // Unhooking the replaced layout keeps it from still calling the owner's callback.
                CurrentLayout.LayoutChanged -= OnLayoutChanged;
            }
            CurrentLayout = layout;
            // The new layout is invalidated so that its next PerformLayout arranges the children
            // again.
            InvalidateLayout();
            if (CurrentLayout != null)
            {
                CurrentLayout.LayoutChanged += OnLayoutChanged;
            }
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            _LayoutChangedHandler?.Invoke();
        }

        /// <summary>
        /// Empty when there is no layout or only the default handler.
        /// </summary>
        public UnitRect LayoutRect => CurrentLayout != null && !(CurrentLayout is DefaultLayoutHandler) ? CurrentLayout.LayoutRect : UnitRect.Empty;

        public void InvalidateLayout()
        {
            CurrentLayout?.InvalidateLayout();
        }

        public void PerformLayout()
        {
            CurrentLayout?.PerformLayout();
        }
    }
}
