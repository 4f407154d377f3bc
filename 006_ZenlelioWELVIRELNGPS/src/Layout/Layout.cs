using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Line;

namespace Zenlelio.WELVIREL.NGPS.Layout
{
	/// <summary>
	/// Base implementation for a layout.
	/// </summary>
    public abstract class Layout : ILayout
    {
        #region Fields

        /// <summary>
        /// Starts invalid, so the first PerformLayout call always runs.
        /// </summary>
        private bool _LayoutInvalid = true;
        private bool _PerformingLayout;
        #endregion Private Fields

        #region Events

        /// <summary>
		/// Is fired, when layout changes.
		/// </summary>
        public event EventHandler LayoutChanged;
        #endregion Public Events

        #region Public Properties

        /// <inheritdoc />
        protected abstract ILayoutContainer Container { get; }

        /// <summary>
        /// Gets a list of all layoutable elements in the container.
        /// </summary>
        [Browsable(false)]
        protected List<Element.Element> LayoutableElements => new List<Element.Element>(Container.Children.Where(child => !child.Pinned && !(child is LineElement)));

        [Browsable(false)]
        private bool IsLayoutSuspended
        {
            // Blocks re-entrant layout while OnPerformLayout runs, and any layout while there is
            // no container.
            get { return _PerformingLayout || Container == null; }
        }

		/// <inheritdoc />
        [Browsable(false)]
        public UnitPoint LayoutStartPoint
        {
            // With no container, CalculateLayoutRect returns Rect.Empty, so these properties carry
            // the values of an empty rectangle rather than failing.
            get { return new UnitPoint(CalculateLayoutRect(Container).Location, PageUnit.Mm); }
        }

		/// <inheritdoc />
        [Browsable(false)]
        public virtual UnitSize AvailableLayoutSize
        {
            get { return new UnitSize(CalculateLayoutRect(Container).Size, PageUnit.Mm); }
        }

        /// <inheritdoc />
        [Browsable(false)]
        public virtual UnitRect LayoutRect
        {
            get { return new UnitRect(CalculateLayoutRect(Container), PageUnit.Mm); }
        }
        #endregion Public Properties

		/// <summary>
		/// Performs Layouting.
		/// </summary>
		public void PerformLayout()
		{
			// Repeated calls do nothing until InvalidateLayout marks the layout dirty again.
			if (IsLayoutSuspended || !_LayoutInvalid)
			{
				return;
			}

			try
			{
				// PrePerformLayout runs before the re-entrancy flag is set; if it throws, the
				// finally block still clears the flags and calls PostPerformLayout.
				Container?.PrePerformLayout();
				_PerformingLayout = true;
				OnPerformLayout();
			}
			finally
			{
				// The layout counts as done even when OnPerformLayout throws, so a failing layout
				// is not retried until it is invalidated again.
				_LayoutInvalid = false;
				_PerformingLayout = false;
				Container?.PostPerformLayout();
			}
		}

		/// <summary>
		/// Invalidates Layouting.
		/// </summary>
		public virtual void InvalidateLayout()
		{
			_LayoutInvalid = true;
		}
		#region Public Methods

		/// <inheritdoc />
		protected abstract void OnPerformLayout();

		/// <summary>
		/// Signals, layout has changed.
		/// </summary>
		protected void SignalLayoutChanged()
		{
			// Marks the layout dirty before notifying, so a handler calling PerformLayout runs a
			// fresh pass.
			InvalidateLayout();

			LayoutChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Gets the Layout Rectangle for a container.
		/// </summary>
		/// <param name="container">A container.</param>
		/// <returns>A <see cref="Rect"/>.</returns>
		public static Rect CalculateLayoutRect(ILayoutContainer container)
		{
			var result = Rect.Empty;

			if (container != null)
			{
				result = container.CalculateLayoutRect();
			}

		    return result;
		}
		#endregion Public Methods
	}
}
