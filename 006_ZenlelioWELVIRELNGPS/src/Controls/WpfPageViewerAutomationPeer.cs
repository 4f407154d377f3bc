/*
 * Exposes a report page shown in the viewer to UI Automation as a tree. The viewer's peer builds
 * one container peer each for the page header, content and footer, then one peer per pinned
 * tooltip, numbered from 1. Container peers walk their element's children, skip elements the
 * finder rejects, and pick a container, label or generic element peer by the element's type. Each
 * element peer reports screen bounds by mapping its element's path bounds through page and viewer
 * coordinates, and its clickable point is the centre of those bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	using Element = Zenlelio.WELVIREL.NGPS.Element.Element;

	/// <summary>
	/// Provides an automation peer for <see cref="Controls.WpfPageViewer"/>.
	/// </summary>
	class WpfPageViewerAutomationPeer : FrameworkElementAutomationPeer
	{
		/// <summary>
		/// The viewer whose current page is exposed; it also supplies the tooltip manager and the
		/// coordinate mapping that the nested peers use.
		/// </summary>
		private readonly WpfPageViewer _PageViewer;

		/// <summary>
		/// Creates an instance of <see cref="WpfPageViewerAutomationPeer"/>.
		/// </summary>
		/// <param name="pageViewer">The page viewer for which the peer is being created.</param>
		/// <exception cref="ArgumentNullException">Thrown if pageViewer is <c>null</c>.</exception>
		public WpfPageViewerAutomationPeer(WpfPageViewer pageViewer)
			: base(pageViewer)
		{
			_PageViewer = pageViewer ?? throw new ArgumentNullException(nameof(pageViewer));
		}

		/// <inheritdoc />
		protected override string GetClassNameCore() => "Report page viewer";

		/// <inheritdoc />
		protected override string GetAutomationIdCore() => base.GetAutomationIdCore();

		/// <inheritdoc />
		protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Tree;

		/// <summary>
		/// Shared result for a page that is missing or disposed, so callers get the same instance
		/// each time and no list is allocated per query.
		/// </summary>
		private static readonly List<AutomationPeer> EmptyList = new List<AutomationPeer>();

		/// <inheritdoc />
		protected override List<AutomationPeer> GetChildrenCore()
		{
			// The page is read again on each query, so the children follow whichever page the
			// viewer shows at that moment.
			var page = _PageViewer.Page;
			if (page == null || page.IsDisposed)
				return EmptyList;

			// Header, content and footer always come first, in this order, ahead of any pinned
			// tooltips.
			var result = new List<AutomationPeer>(3)
			{
				new ContainerAutomationPeer(_PageViewer, page.Header),
				new ContainerAutomationPeer(_PageViewer, page.Content),
				new ContainerAutomationPeer(_PageViewer, page.Footer)
			};

			// Materialised once so the emptiness test and the projection below don't run the query
			// twice.
			var pinnedTooltips = _PageViewer.TooltipManager.GetPinnedTooltips(page).ToList();
			if (!pinnedTooltips.IsEmpty())
			{
				// Indexes passed on are one-based: with two pinned tooltips the peers get 1 and 2,
				// which become the ids "Pinned Tooltip 1" and "Pinned Tooltip 2".
				result.AddRange(pinnedTooltips.Select((tooltip, index) => new PinnedTooltipAutomationPeer(_PageViewer, tooltip, index + 1)));
			}

			return result;
		}

		/// <summary>
		/// Peer for a header, content, footer or nested container; it reports itself as not being a
		/// content element, while its element children are exposed beneath it.
		/// </summary>
		private class ContainerAutomationPeer : ElementAutomationPeer<Container>
		{
			/// <inheritdoc />
			public ContainerAutomationPeer(WpfPageViewer pageViewer, Container container)
				: base(pageViewer, container)
			{
				if (pageViewer == null)
					throw new ArgumentNullException(nameof(pageViewer));
			}

			/// <inheritdoc />
			protected override bool IsContentElementCore() => false;

			/// <inheritdoc />
			protected override List<AutomationPeer> GetChildrenCore()
			{
				var result = new List<AutomationPeer>();

				// Only direct children are visited here; deeper levels appear when a nested
				// container peer is asked for its own children.
				foreach (var element in Element.Children)
				{
					if (!ElementFinder.IsExplorable(element, false))
						continue;

					// The container test runs before the label test, so an element that is both
					// gets a container peer and keeps its children.
					if (element is Container container)
					{
						result.Add(new ContainerAutomationPeer(PageViewer, container));
					}
					else if (element is ILabelElement)
					{
						result.Add(new LabelElementAutomationPeer(PageViewer, element));
					}
					else
					{
						result.Add(new ElementAutomationPeer<Element>(PageViewer, element));
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Base peer for any report element; it is not tied to a WPF element, so it supplies each
		/// property itself and exposes no patterns and no children.
		/// </summary>
		private class ElementAutomationPeer<T> : AutomationPeer where T : Element
		{
			public ElementAutomationPeer(WpfPageViewer pageViewer, T element)
			{
				PageViewer = pageViewer ?? throw new ArgumentNullException(nameof(pageViewer));
				Element = element ?? throw new ArgumentNullException(nameof(element));
			}

			public T Element { get; }

			protected WpfPageViewer PageViewer { get; }

			/// <inheritdoc />
			protected override List<AutomationPeer> GetChildrenCore() => new List<AutomationPeer>();

			/// <inheritdoc />
			public override object GetPattern(PatternInterface patternInterface) => null;

			/// <inheritdoc />
			protected override Rect GetBoundingRectangleCore()
			{
				// The bounds come from the element's path and are treated as millimetres in the
				// element's own space.
				var elementBounds = Element.ElementPath.Bounds;

				// Each corner is mapped from element space to global page coordinates in
				// millimetres, then to viewer coordinates, then to screen pixels, and the steps
				// must run in this order. Only the two opposite corners are mapped, so the result
				// assumes the chain keeps the rectangle axis-aligned.
				var screenTopLeft = PageViewer.PointToScreen(PageViewer.PageToScreen(Element.Element2Global(new UnitPoint(elementBounds.TopLeft, PageUnit.Mm), false)));
				var screenBottomRight = PageViewer.PointToScreen(PageViewer.PageToScreen(Element.Element2Global(new UnitPoint(elementBounds.BottomRight, PageUnit.Mm), false)));

				// The rectangle spans both mapped corners, whichever way round they lie. For example, a top
				// left of (100, 50) and a bottom right of (300, 80) give a 200 by 30 rectangle at
				// (100, 50).
				return new Rect(screenTopLeft, screenBottomRight);
			}

			/// <inheritdoc />
			protected override bool IsOffscreenCore() => false;

			/// <inheritdoc />
			protected override AutomationOrientation GetOrientationCore() => AutomationOrientation.None;

			/// <inheritdoc />
			protected override string GetItemTypeCore() => Element.Description;

			/// <inheritdoc />
			protected override string GetClassNameCore() => Element.GetType().Name;

			/// <inheritdoc />
			protected override string GetItemStatusCore() => string.Join(Environment.NewLine, Element.DataBinding.CheckedDataNames);

			/// <inheritdoc />
			protected override bool IsRequiredForFormCore() => false;
			/// <inheritdoc />
			protected override bool IsKeyboardFocusableCore() => false;

			/// <inheritdoc />
			protected override bool HasKeyboardFocusCore() => false;

			/// <inheritdoc />
			protected override bool IsEnabledCore() => Element.IsVisible(false, ReportRenderOptions.Display);

			/// <inheritdoc />
			protected override bool IsPasswordCore() => false;

			/// <inheritdoc />
			protected override string GetAutomationIdCore() => I18NDescriptionAttribute.GetInvariantDescription(Element.GetType());

			/// <inheritdoc />
			protected override string GetNameCore() => Element.DisplayName;

			/// <inheritdoc />
			protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;

			/// <inheritdoc />
			protected override bool IsContentElementCore() => true;

			/// <inheritdoc />
			protected override bool IsControlElementCore() => false;

			/// <inheritdoc />
			protected override AutomationPeer GetLabeledByCore() => null;

			/// <inheritdoc />
			protected override string GetHelpTextCore() => Element.TitleDescription;

			/// <inheritdoc />
			protected override string GetAcceleratorKeyCore() => "";

			/// <inheritdoc />
			protected override string GetAccessKeyCore() => "";

			/// <inheritdoc />
			protected override Point GetClickablePointCore()
			{
				var bounds = GetBoundingRectangleCore();
				// Centre of the bounds: a rectangle at (100, 50) sized 200 by 30 gives the point
				// (200, 65).
				return new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			}

			/// <inheritdoc />
			protected override void SetFocusCore()
			{
			}
		}

		/// <summary>
		/// Same as the generic element peer, but named by the label's value and typed as text.
		/// </summary>
		private class LabelElementAutomationPeer : ElementAutomationPeer<Element>
		{
			private readonly ILabelElement _Label;

			public LabelElementAutomationPeer(WpfPageViewer pageViewer, Element label)
				: base(pageViewer, label)
			{
				// The cast throws ArgumentNullException both for null and for an element that does
				// not implement the label interface; the container peer only creates this peer for
				// label elements.
				_Label = label as ILabelElement ?? throw new ArgumentNullException(nameof(label));
			}

			/// <inheritdoc />
			protected override string GetNameCore() => _Label.Value;

			/// <inheritdoc />
			protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Text;
		}

		/// <summary>
		/// Wraps the tooltip's element for bounds, visibility and status, but takes its item type,
		/// class, id and name from the pinned-tooltip record and its index.
		/// </summary>
		private class PinnedTooltipAutomationPeer : ElementAutomationPeer<Element>
		{
			private readonly TooltipManager.PinnedTooltip _PinnedTooltip;
			/// <summary>
			/// One-based position among the page's pinned tooltips, used only to build the
			/// automation id.
			/// </summary>
			private readonly int _Index;

			public PinnedTooltipAutomationPeer(WpfPageViewer pageViewer, TooltipManager.PinnedTooltip pinnedTooltip, int index)
				: base(pageViewer, pinnedTooltip.Tooltip)
			{
				_PinnedTooltip = pinnedTooltip ?? throw new ArgumentNullException(nameof(pinnedTooltip));
				_Index = index;
			}

			/// <inheritdoc />
			protected override string GetItemTypeCore() => _PinnedTooltip.GetType().FullName;

			/// <inheritdoc />
			protected override string GetClassNameCore() => _PinnedTooltip.GetType().Name;

			/// <inheritdoc />
			protected override string GetAutomationIdCore() => $"Pinned Tooltip {_Index}";

			/// <inheritdoc />
			protected override string GetNameCore() => _PinnedTooltip.TooltipTitle;

			/// <inheritdoc />
			protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Image;

			/// <inheritdoc />
			protected override string GetHelpTextCore() => "A tooltip which has been pinned to the page.";
		}
	}
}
