/*
 * Hosts one report page as a zoomable, pannable, rotatable WPF user control with hyperlink,
 * tooltip and touch handling. Assigning the Page property goes through UpdatePage, which detaches
 * the old page and presenter, subscribes to the new page's events and wraps it in a
 * ReportPagePresenter that becomes the ScrollViewer content. Zoom, ZoomType, rotation and control
 * size feed into UpdateView and FitZoom. Those recompute the zoom and push it to the presenter.
 * Mouse and touch handlers share state fields (_HrefElem, _CapturedHrefElem, _HandClickPoint, the
 * touch fields) to decide between panning, tooltips, runtime modifier popups and running an
 * element's hyperlink actions. Hyperlink highlights and tooltip outlines are redrawn into a
 * DrawingGroup that is layered into the presenter's overlay.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.Features;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.HyperRef.Messages;
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;
using Zenlelio.WELVIREL.NGPS.TooltipHighlightingService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.Overlay;
using Zenlelio.WELVIREL.PiWeb.UI.Cursors;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using WOControls = Xceed.Wpf.Toolkit.Core.Utilities;

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	public partial class WpfPageViewer : UserControl,IDisposable,IComponentConnector
	{
		private static readonly ILog Log = LogManager.GetLogger("WpfPageViewer");
		/// <summary>
		/// Created in the constructor with a 500 ms and a 2 s span; ShowHrefTooltip hides it and
		/// then shows the hyperlink description ToolTip through it.
		/// </summary>
		private readonly TooltipTimer _TooltipTimer;
		/// <summary>
		/// Holds the hover outline and tooltip highlights; UpdateHRefDrawing reopens it, and
		/// because RebuildOverlay embeds this group, new content appears without rebuilding the
		/// overlay.
		/// </summary>
		private readonly DrawingGroup _HrefDrawing = new DrawingGroup();
		/// <summary>
		/// Combines the user Overlay and _HrefDrawing; one instance is appended to each presenter's
		/// overlay and removed again in UnregisterPresenter.
		/// </summary>
		private readonly DrawingGroup _OverlayDrawing = new DrawingGroup();
		/// <summary>
		/// Part of every presenter's RenderTransform; RotateView animates its scale for the
		/// rotation effect, and the animation reverts when it finishes.
		/// </summary>
		private readonly ScaleTransform _ReportPageScaling = new ScaleTransform(1, 1);
		/// <summary>
		/// Also part of every presenter's RenderTransform; only animated by RotateView, while the
		/// lasting angle lives in the presenter's RotationAngle.
		/// </summary>
		private readonly RotateTransform _AnimationReportPageRotation = new RotateTransform();
		private UnitSize _PaperSizeMargin = ReportPagePresenter.DefaultPaperSizeMargin;
		/// <summary>
		/// Element with a hyperlink currently under the mouse, as set by GetCurrentHyperRefCursor;
		/// it is null for interactive elements and while tooltip mode is active.
		/// </summary>
		private Element.Element _HrefElem;
		/// <summary>
		/// Hyperlink element that was under the mouse when the button went down; a link runs on
		/// release only if it is still the same element.
		/// </summary>
		private Element.Element _CapturedHrefElem;
		private bool _RenderBorder = true;
		private bool _ShowElementPopups = true;
		private TooltipShape _CurrentTooltip;
		/// <summary>
		/// Last mouse position during a hand drag; it is set on mouse down and reset to default on
		/// mouse up, and the default value means no drag is in progress.
		/// </summary>
		private Point _HandClickPoint;
		private IRuntimeModifierProvider _RuntimeModifierProvider;
		private IDataBindingService _DataBindingService;
		private bool _EditorMode;
		/// <summary>
		/// Set whenever the hyperlink drawing must be rebuilt; UpdateHRefDrawing clears it, so
		/// extra queued timer ticks do nothing.
		/// </summary>
		private bool _HrefDirty;
		/// <summary>
		/// Reentrancy guard for UpdateView, because setting Zoom there raises OnZoomChanged, which
		/// calls UpdateView again.
		/// </summary>
		private bool _Updating;
		private PageViewerZoomType _ZoomType;
		/// <summary>
		/// Lazily filled cache of tooltip shapes per provider for the current page; it is reset on
		/// page change and on every object change.
		/// </summary>
		private IDictionary<ITooltipProvider, IReadOnlyCollection<TooltipShape>> _Tooltips;
		/// <summary>
		/// Single reused timer that combines non-immediate Repaint calls made within 5 ms into one
		/// presenter refresh.
		/// </summary>
		private DispatcherTimer _RedrawTimer;
		private DispatcherTimer _TouchTimer;
		/// <summary>
		/// Timestamp and position of the previous touch down; they are compared against the next
		/// touch to detect double taps and short taps.
		/// </summary>
		private int _LastTouchTimestamp;
		private Point _LastTouchPoint;
		/// <summary>
		/// Zoom accumulated during a pinch, starting from Zoom and multiplied by each delta's
		/// scale; it is applied by the touch timer and on completion.
		/// </summary>
		private double _TouchZoom;
		/// <summary>
		/// Page point midway between the two fingers at the first two-finger delta; it is kept for
		/// the rest of the pinch and cleared on touch down.
		/// </summary>
		private UnitPoint? _TouchZoomCenter;
		/// <summary>
		/// Private copy of the current page; ReleasePage nulls it when that page is disposed, while
		/// the Page dependency property keeps its value.
		/// </summary>
		private Page _Page;
		/// <summary>
		/// Subscriptions to the owning window's and overlay container's LocationChanged events;
		/// they are replaced on each ShowTooltip call and disposed in Dispose.
		/// </summary>
		private CompositeDisposable _Subscription;
		private Drawing _Overlay = new DrawingGroup();

		/// <summary>
		/// Changing this service moves the HighlightedTooltipsChanged subscription from the old
		/// instance to the new one, so highlights redraw without polling.
		/// </summary>
		public static readonly DependencyProperty TooltipHighlightingServiceProperty = DependencyProperty.Register("TooltipHighlightingService", typeof(ITooltipHighlightingService), typeof(WpfPageViewer), new FrameworkPropertyMetadata(null, OnTooltipHighlightingServiceChanged));
		public static readonly DependencyProperty TooltipProviderFactoryProperty = DependencyProperty.Register("TooltipProviderFactory", typeof(ITooltipProviderFactory), typeof(WpfPageViewer), new PropertyMetadata(null));
		/// <summary>
		/// The callback refreshes the view, overlay and presenter zoom, and switches ZoomType to
		/// Fit when the new value equals the fitting zoom.
		/// </summary>
		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(WpfPageViewer), new FrameworkPropertyMetadata(1.0, OnZoomChanged));
		public static readonly DependencyProperty MinimumZoomProperty = DependencyProperty.Register("MinimumZoom", typeof(double), typeof(WpfPageViewer), new FrameworkPropertyMetadata(1D));
		public static readonly DependencyProperty PageProperty = DependencyProperty.Register("Page", typeof(Page), typeof(WpfPageViewer), new PropertyMetadata(null, PagePropertyChangedCallback));
		public static readonly DependencyProperty MessengerProperty = DependencyProperty.Register("Messenger", typeof(IMessenger), typeof(WpfPageViewer), new PropertyMetadata(null));
		/// <summary>
		/// Visible part of the content as fractions of the scroll extent; setting it scrolls the
		/// view, and scrolling sets it back through CalculateScrollViewRectangle.
		/// </summary>
		public static readonly DependencyProperty ViewRectangleProperty = DependencyProperty.Register("ViewRectangle", typeof(Rect), typeof(WpfPageViewer), new PropertyMetadata(default(Rect), OnViewRectangleChanged));


		public ReportRenderOptions ReportRenderOption { get; set; } = ReportRenderOptions.Display;
		/// <summary>
		/// A single canvas shared by all presenters; it has to be detached from the old presenter's
		/// RootCanvas before it is added to a new one, because a WPF element can have only one
		/// parent.
		/// </summary>
		internal Canvas LayoutRoot { get; } = new Canvas { SnapsToDevicePixels = true, UseLayoutRounding = true };

		public WpfPageViewer()
		{
			this.InitializeComponent();
			this.TooltipManager = new TooltipManager(this);
			this.TooltipActive = false;
			this.EnableBitmapCache = true;
			// Lets the XAML bindings inside RootGrid resolve against this control's own
			// properties.
			this.RootGrid.DataContext = this;
			_TooltipTimer = new TooltipTimer(TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(2));
		}

		private void TooltipHighlightingService_HighlightedTooltipsChanged(object sender, EventArgs e)
		{
			// Marks the drawing dirty first, because UpdateHRefDrawing returns without drawing
			// while the flag is clear.
			_HrefDirty = true;
			this.UpdateHRefDrawing(sender, e);
		}

		public event EventHandler ZoomChanged;
		public event EventHandler DrawingOffsetChanged;
		public event EventHandler WindowLocationChanged;

		public IMessenger Messenger
		{
			get => (IMessenger)this.GetValue(MessengerProperty);
			set => this.SetValue(MessengerProperty, value);
		}

		/// <summary>
		/// Indicates if caching should be enabled for the page view. This decreases render timings but also increases memory usage for larger reports.
		/// </summary>
		public bool EnableBitmapCache { get; set; }

		/// <summary>
		/// Drawing that will be drawn over the report page.
		/// </summary>
		public Drawing Overlay
		{
			get => _Overlay;
			set
			{
				_Overlay = value;
				// The overlay content is copied into _OverlayDrawing, so replacing the drawing
				// needs a rebuild to become visible.
				RebuildOverlay();
			}
		}
		private ReportPagePresenter CurrentPresenter
		{
			get => this.ScrollViewer.Content as ReportPagePresenter;
			set => this.ScrollViewer.Content = value;
		}
		private bool HasCurrentPresenter => this.ScrollViewer.Content is ReportPagePresenter;
		/// <summary>
		/// Returns a zero vector while there is no page or presenter.
		/// </summary>
		public Vector DrawingOffset => _Page != null && this.HasCurrentPresenter ? CurrentPresenter.DrawingOffset: default;
		public double ReportRotationAngle
		{
			get
			{
				// Rotation is stored on the presenter only, so without one the angle reads as 0
				// and the setter is ignored.
				if (!this.HasCurrentPresenter)
				{
					return 0;
				}

				return CurrentPresenter.RotationAngle;
			}
			set
			{
				if (this.HasCurrentPresenter)
				{
					this.CurrentPresenter.RotationAngle = value;
				}
			}
		}
		public bool RenderBorder
		{
			get => _RenderBorder;
			set
			{
				// The value is also kept locally so that CreateAndRegisterPresenter can pass it to
				// presenters created later.
				_RenderBorder = value;
				if (this.HasCurrentPresenter)
				{
					this.CurrentPresenter.RenderBorder = value;
				}
			}
		}

		public Brush ReportBackgroundBrush
		{
			get => this.Background;
			set => this.Background = value;
		}

		[Browsable(false)]
		public Page Page
		{
			get => (Page)this.GetValue(PageProperty);
			set => this.SetValue(PageProperty, value);
		}


		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool EditorMode
		{
			get => _EditorMode;
			set
			{
				if (_EditorMode == value)
				{
					return;
				}
				_EditorMode = value;
				// Editor mode changes both the content rectangle and the zoom range in CheckZoom,
				// so the page is redrawn.
				Repaint();
			}
		}

		[DefaultValue(false)]
		public bool AutoHand { get; set; }

		public TooltipManager TooltipManager { get; }

		public bool ShowPaperSizeMargin
		{
			// Reports true only while the default margin is applied; any other margin value reads
			// as false.
			get => _PaperSizeMargin == ReportPagePresenter.DefaultPaperSizeMargin;
			set
			{
				_PaperSizeMargin = value ? ReportPagePresenter.DefaultPaperSizeMargin : ReportPagePresenter.NonePaperSizeMargin;
				if (this.HasCurrentPresenter)
				{
					this.CurrentPresenter.PaperSizeMargin = _PaperSizeMargin;
				}
			}
		}

		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowElementPopups
		{
			get => _ShowElementPopups;
			set
			{
				_ShowElementPopups = value;
				RepaintHRef();
			}
		}

		/// <summary>
		/// Report zoom. One can specify various predefined zoom levels.
		/// </summary>
		[DefaultValue(1.0)]
		public double Zoom
		{
			get => (double)this.GetValue(ZoomProperty);
			// The value is clamped by CheckZoom before it is stored; for example 12 becomes 10,
			// and 0.05 becomes 0.1 in editor mode.
			set => this.SetValue(ZoomProperty, CheckZoom(value));
		}

		[DefaultValue((string)null)]
		public ITooltipHighlightingService TooltipHighlightingService
		{
			get => (ITooltipHighlightingService)this.GetValue(TooltipHighlightingServiceProperty);
			set => this.SetValue(TooltipHighlightingServiceProperty, value);
		}

		public ITooltipProviderFactory TooltipProviderFactory
		{
			get => (ITooltipProviderFactory)this.GetValue(TooltipProviderFactoryProperty);
			set => this.SetValue(TooltipProviderFactoryProperty, value);
		}

		public Rect ViewRectangle
		{
			get => (Rect)this.GetValue(ViewRectangleProperty);
			set => this.SetValue(ViewRectangleProperty, value);
		}

		public double MinimumZoom
		{
			get => (double)this.GetValue(MinimumZoomProperty);
			set => this.SetValue(MinimumZoomProperty, value);
		}

		[DefaultValue(PageViewerZoomType.Default)]
		public PageViewerZoomType ZoomType
		{
			get => _ZoomType;
			set
			{
				if (_ZoomType == value)
				{
					return;
				}
				_ZoomType = value;

				// In Fit mode the whole page is shown, so the scroll bars are hidden; the other
				// modes get automatic scroll bars.
				if (value == PageViewerZoomType.Fit)
				{
					this.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
					this.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
				}
				else
				{
					this.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
					this.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
				}

				// Recomputes Zoom for the new type through FitZoom.
				this.UpdateView();
			}
		}

		public bool TooltipActive
		{
			// True when tooltips are switched on or Ctrl is held. The WPF check needs Ctrl alone,
			// while the Windows Forms bitmask check also accepts combinations such as Ctrl+Shift.
			get => this.TooltipManager.TooltipActive || Keyboard.Modifiers == ModifierKeys.Control || (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control;
			set => this.TooltipManager.TooltipActive = value;
		}

		/// <summary>
		/// size that would be preferred by control excluding margin size when the entire report would be drawn at this zoom level
		/// </summary>
		private Size PreferredControlSize
		{
			get
			{
				if (_Page != null && _Page.Report != null)
				{
					var margin = this.HasCurrentPresenter ? CurrentPresenter.PaperSizeMargin : UnitSize.Zero;
					// Content size in millimetres is converted to WPF units, scaled by Zoom, and
					// the unscaled paper margin is added.
					return (Size)((Vector)this.GetContentRectAsMm().Size * UnitConverter.MmToWpf * this.Zoom + (Vector)margin.AsMm * UnitConverter.MmToWpf);
				}

				// A NaN size makes the greater-than comparisons in WholePageVisible false, so a
				// viewer without a report counts as showing the whole page.
				return new Size(double.NaN, double.NaN);
			}
		}

		private static void OnViewRectangleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// NaN sizes come from an uninitialized rectangle and are ignored.
			if (!(sender is WpfPageViewer element) || double.IsNaN(((Rect)e.NewValue).Height) || double.IsNaN(((Rect)e.NewValue).Width))
			{
				return; // don't interfere with initialization
			}

			var rectangle = (Rect)e.NewValue;

			// Fractions are scaled back to pixels; for example X = 0.2 with an extent width of
			// 1000 scrolls to offset 200, matching what CalculateScrollViewRectangle produced.
			var x = rectangle.X * element.ScrollViewer.ExtentWidth;
			var y = rectangle.Y * element.ScrollViewer.ExtentHeight;
			if (!GeoHelper.IsValid(x) || !GeoHelper.IsValid(y))
			{
				return;
			}
			element.ScrollViewer.ScrollToHorizontalOffset(x);
			element.ScrollViewer.ScrollToVerticalOffset(y);
		}

		private static void PagePropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			((WpfPageViewer)obj).UpdatePage((Page)args.NewValue, (Page)args.OldValue);
		}

		/// <summary>
		/// The order matters. The scroll offset is saved first, the old presenter and page handlers
		/// are detached, and only then is the new presenter built. The new presenter copies
		/// RotationAngle from the old presenter while that one is still the ScrollViewer content.
		/// </summary>
		private void UpdatePage(Page newPage, Page oldPage)
		{
			var offset = new Point(this.ScrollViewer.HorizontalOffset, this.ScrollViewer.VerticalOffset);
			this.TooltipManager.HideTooltip();

			// Must run before CreateAndRegisterPresenter so the shared LayoutRoot and
			// _OverlayDrawing are free to be attached again.
			this.UnregisterPresenter(this.CurrentPresenter);
			this.ReleasePage(oldPage, EventArgs.Empty);

			_Page = newPage;
			_RuntimeModifierProvider = null;
			_CurrentTooltip = null;
			_DataBindingService = null;

			ReportPagePresenter reportTitlePresenter = null;
			if (newPage != null)
			{
				// Handlers are attached even when the page has no report, so disposal and change
				// events still reach this viewer; without a report no presenter is created and the
				// content becomes null.
				newPage.Disposed += this.ReleasePage;
				newPage.ChildElementChanged += this.ObjectChanged;
				newPage.Changed += this.ObjectChanged;
				newPage.SizeChanged += this.PageSizeChanged;
				newPage.TemplateChanged += this.PageTemplateChanged;

				if (newPage.Report != null)
				{
					reportTitlePresenter = this.CreateAndRegisterPresenter(newPage);
					// Restores the scroll position saved before the switch, so moving between
					// pages keeps the view position.
					this.ScrollViewer.ScrollToHorizontalOffset(offset.X);
					this.ScrollViewer.ScrollToVerticalOffset(offset.Y);
					_RuntimeModifierProvider = this.Page.Report.ServiceContainer.GetInstance<IRuntimeModifierProvider>();
					_DataBindingService = this.Page.Report.ServiceContainer.GetInstance<IDataBindingService>();
					// Clears the tooltip shape cache so GetTooltipProvider rebuilds it for the new
					// page.
					_Tooltips = null;
				}
			}

			this.CurrentPresenter = reportTitlePresenter;
			this.UpdateView();
			this.RebuildOverlay();
			this.UpdateHyperRef();
			this.UpdateMinimumZoom();
			// Shows the LicenseInfo banner only when NeedDisplayCmmWarning is true.
			this.LicenseInfo.Visibility = this.NeedDisplayCmmWarning() ? Visibility.Visible : Visibility.Collapsed;
		}

		private bool NeedDisplayCmmWarning()
		{
			// Requires one feature switch check to pass and the other to fail, and at least one
			// element found on the page whose type is not licensed.
			return Page != null && PiWebFeatureSwitch.IsValidCmm() && !PiWebFeatureSwitch.IsValidCmmPlus()
				   && ElementFinder.FindAll(this.Page, true).Any(e => !PiWebFeatureSwitch.IsLicensed(e.GetType()));
		}

		/// <summary>
		/// Builds the presenter with the viewer's current zoom, border, margin and editor settings.
		/// Scale and rotate transforms are shared across presenters, and touch manipulation and the
		/// overlay are wired onto its drawing element.
		/// </summary>
		private ReportPagePresenter CreateAndRegisterPresenter(Page page)
		{
			var presenter = new ReportPagePresenter(page, this.ReportRenderOption, this.EnableBitmapCache)
			{
				Zoom = this.Zoom,
				RenderBorder = _RenderBorder,
				PaperSizeMargin = _PaperSizeMargin,
				RenderTransform = new TransformGroup { Children = { _AnimationReportPageRotation, _ReportPageScaling } },
				EditorMode = this.EditorMode
			};

			presenter.DrawingOffsetChanged += this.ReportPagePresenter_DrawingOffsetChanged;
			presenter.RootCanvas.Children.Add(this.LayoutRoot);

			presenter.ReportPageDrawingElement.IsManipulationEnabled = true;
			presenter.ReportPageDrawingElement.IsHitTestVisible = true;
			presenter.ReportPageDrawingElement.ManipulationStarting += this.Presenter_ManipulationStarting;
			presenter.ReportPageDrawingElement.ManipulationDelta += this.Presenter_ManipulationDelta;
			presenter.ReportPageDrawingElement.ManipulationInertiaStarting += this.Presenter_ManipulationInertiaStarting;
			presenter.ReportPageDrawingElement.ManipulationCompleted += this.Presenter_ManipulationCompleted;
			presenter.ReportPageDrawingElement.TouchUp += this.Presenter_TouchUp;
			presenter.ReportPageDrawingElement.TouchDown += this.Presenter_TouchDown;
			// During UpdatePage the old presenter is still current here, so its rotation carries
			// over to the new page.
			if (this.HasCurrentPresenter)
			{
				presenter.RotationAngle = this.CurrentPresenter.RotationAngle;
			}
			using (var drawingContext = presenter.Overlay.Append())
			{
				drawingContext.DrawDrawing(_OverlayDrawing);
			}

			return presenter;
		}

		/// <summary>
		/// Undoes CreateAndRegisterPresenter: it drops the shared transform, overlay drawing and
		/// LayoutRoot, and detaches the offset and touch handlers. Null is ignored.
		/// </summary>
		private void UnregisterPresenter(ReportPagePresenter presenter)
		{
			if (presenter == null)
			{
				return;
			}

			presenter.RenderTransform = null;
			presenter.Overlay.Children.Remove(_OverlayDrawing);
			presenter.RootCanvas.Children.Remove(this.LayoutRoot);
			presenter.DrawingOffsetChanged -= this.ReportPagePresenter_DrawingOffsetChanged;

			presenter.ReportPageDrawingElement.IsManipulationEnabled = true;
			presenter.ReportPageDrawingElement.ManipulationStarting -= this.Presenter_ManipulationStarting;
			presenter.ReportPageDrawingElement.ManipulationDelta -= this.Presenter_ManipulationDelta;
			presenter.ReportPageDrawingElement.ManipulationInertiaStarting -= this.Presenter_ManipulationInertiaStarting;
			presenter.ReportPageDrawingElement.ManipulationCompleted -= this.Presenter_ManipulationCompleted;
			presenter.ReportPageDrawingElement.TouchUp -= this.Presenter_TouchUp;
			presenter.ReportPageDrawingElement.TouchDown -= this.Presenter_TouchDown;
		}

		private void ReportPagePresenter_DrawingOffsetChanged(object sender, EventArgs e)
		{
			this.DrawingOffsetChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Serves both as the Disposed handler and as an explicit call with the old page; senders
		/// that are not a Page are ignored, and _Page is cleared only if it is that page.
		/// </summary>
		private void ReleasePage(object sender, EventArgs e)
		{
			if (!(sender is Page page))
			{
				return;
			}

			page.Disposed -= this.ReleasePage;
			page.ChildElementChanged -= this.ObjectChanged;
			page.Changed -= this.ObjectChanged;
			page.SizeChanged -= this.PageSizeChanged;
			page.TemplateChanged -= this.PageTemplateChanged;

			if (_Page == page)
			{
				_Page = null;
			}
		}

		/// <summary>
		/// Sets MinimumZoom to the smaller fitting factor, capped at 1. For example, fitting
		/// factors 0.8 and 1.3 give 0.8, while 1.5 and 2.0 give 1.
		/// </summary>
		private void UpdateMinimumZoom()
		{
			var transform = new RotateTransform(this.ReportRotationAngle, _AnimationReportPageRotation.CenterX, _AnimationReportPageRotation.CenterY);
			var size = this.FitZoom(transform);
			var type = this.ZoomType;
			// MinimumZoom is updated before Zoom so that CheckZoom clamps the new zoom against the
			// new lower bound.
			this.MinimumZoom = Math.Min(1, Math.Min(size.Width, size.Height));
			if (type == PageViewerZoomType.Fit)
			{
				this.Zoom = this.MinimumZoom = this.MinimumZoom;
			}
			// Restores the zoom type read at the start, because setting Zoom may have switched it
			// to Fit in OnZoomChanged.
			this.ZoomType = type;
		}

		private static void OnTooltipHighlightingServiceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is WpfPageViewer c))
			{
				return;
			}

			if (e.OldValue is ITooltipHighlightingService oldHS)
			{
				oldHS.HighlightedTooltipsChanged -= c.TooltipHighlightingService_HighlightedTooltipsChanged;
			}

			if (e.NewValue is ITooltipHighlightingService newHS)
			{
				newHS.HighlightedTooltipsChanged += c.TooltipHighlightingService_HighlightedTooltipsChanged;
			}

			// Reapplies the view and overlay so highlights from the new service are drawn.
			c.UpdateView();
			c.RebuildOverlay();
		}

		private static void OnZoomChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var c = (WpfPageViewer)sender;
			if (c == null)
			{
				return;
			}

			var transform = new RotateTransform(c.ReportRotationAngle, c._AnimationReportPageRotation.CenterX, c._AnimationReportPageRotation.CenterY);
			var rect = c.FitZoom(transform);
			var min = Math.Min(rect.Width, rect.Height);
			// A zoom that equals the smaller fitting factor switches ZoomType to Fit, which also
			// hides the scroll bars.
			if (((double)e.NewValue).IsEqualTo(min))
			{
				c.ZoomType = PageViewerZoomType.Fit;
			}

			c.UpdateView();
			c.RebuildOverlay();
			if (c.HasCurrentPresenter)
			{
				// Forwards the zoom to the presenter after the view update, so the presenter draws
				// at the final value.
				c.CurrentPresenter.Zoom = c.Zoom;
			}
			c.ZoomChanged?.Invoke(c, EventArgs.Empty);
		}

		public void MoveFocusToFirstChild()
		{
			// Refreshes immediately before focus moves, so the focus target exists in the rendered
			// content.
			this.Repaint(true);
			this.Focus();
			this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		/// <summary>
		/// Rotates the view of the report by 90 degrees and fits the report to the window size.
		/// </summary>
		public void RotateView()
		{
			if (_Page == null)
			{
				return;
			}

			// Both transforms pivot around the center of the visible area, so the animated page
			// turns and scales in place.
			this._ReportPageScaling.CenterX = this._AnimationReportPageRotation.CenterX = this.ScrollViewer.ActualWidth / 2;
			this._ReportPageScaling.CenterY = this._AnimationReportPageRotation.CenterY = this.ScrollViewer.ActualHeight / 2;

			var rotationRange = Math.Max(this.ScrollViewer.ExtentWidth, this.ScrollViewer.ExtentHeight);

			// Outside Fit mode, when either viewport dimension is no larger than the larger
			// extent, the angle changes at once without animation.
			if (ZoomType != PageViewerZoomType.Fit && (this.ScrollViewer.ViewportWidth <= rotationRange || this.ScrollViewer.ViewportHeight <= rotationRange))
			{
				this.ReportRotationAngle -= 90;
				return;
			}

			// The temporary transform has the target angle, 90 degrees less, so FitZoom computes
			// the zoom for the rotated page.
			var animationRotation = new RotateTransform(this.ReportRotationAngle, this._AnimationReportPageRotation.CenterX, this._AnimationReportPageRotation.CenterY) { Angle = this.ReportRotationAngle - 90 };

			var zoom = this.Zoom;
			switch (this.ZoomType)
			{
				case PageViewerZoomType.ToHeight:
					zoom = this.FitZoom(animationRotation).Height;
					break;
				case PageViewerZoomType.ToWidth:
					zoom = this.FitZoom(animationRotation).Width;
					break;
				case PageViewerZoomType.Fit:
					var z = this.FitZoom(animationRotation);
					zoom = Math.Min(z.Width, z.Height);
					break;
			}

			// The scale animates to the ratio of new to current zoom; for example, a current zoom
			// of 1 and a fitted zoom of 0.7 animate the scale to 0.7. FillBehavior.Stop resets it
			// afterwards.
			var zoomAnimation = new DoubleAnimation {To = zoom / this.Zoom, IsCumulative = false, FillBehavior = FillBehavior.Stop, Duration = new Duration(TimeSpan.FromSeconds(0.3)), EasingFunction = new QuadraticEase {EasingMode = EasingMode.EaseInOut}};
			var rotationAnimation = new DoubleAnimation { By = -90, IsAdditive = true, FillBehavior = FillBehavior.Stop, Duration = new Duration(TimeSpan.FromSeconds(0.3)), EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } };
			// When the animation ends, the real rotation is written to the presenter and the zoom
			// type is reapplied, so the final Zoom matches what the animation showed.
			rotationAnimation.Completed += (s, e) =>
			{
				this.ReportRotationAngle -= 90;
				this.SetZoomType(this.ZoomType);
			};

			this._ReportPageScaling.BeginAnimation(ScaleTransform.ScaleXProperty, zoomAnimation);
			this._ReportPageScaling.BeginAnimation(ScaleTransform.ScaleYProperty, zoomAnimation);
			// Compose hands off to any running rotation, and IsAdditive adds the -90 degrees on
			// top of it.
			this._AnimationReportPageRotation.BeginAnimation(RotateTransform.AngleProperty, rotationAnimation, HandoffBehavior.Compose);
		}

		/// <summary>
		/// Sets the report zoom.
		/// </summary>
		/// <param name="zoom">Zoom factor (percent / 100)</param>
		public void SetZoom(double zoom)
		{
			// Switches to Default first so UpdateView does not replace the explicit zoom with a
			// fitted one.
			this.ZoomType = PageViewerZoomType.Default;
			this.Zoom = zoom;
		}

		/// <summary>
		/// Sets the zoom type.
		/// </summary>
		/// <param name="zoomType">Sets a predefined zoom-factor, eg. zoom to whole height.</param>
		public void SetZoomType(PageViewerZoomType zoomType)
		{
			var z = this.Zoom;
			var transform = new RotateTransform(this.ReportRotationAngle, this._AnimationReportPageRotation.CenterX, this._AnimationReportPageRotation.CenterY);
			switch (zoomType)
			{
				case PageViewerZoomType.ToHeight:
					z = this.FitZoom(transform).Height;
					break;
				case PageViewerZoomType.ToWidth:
					z = this.FitZoom(transform).Width;
					break;
				case PageViewerZoomType.Fit:
					var s = this.FitZoom(transform);
					z = Math.Min(s.Width, s.Height);
					break;
			}

			// Zoom is set before ZoomType; setting the same type again returns early in the setter
			// without another UpdateView.
			this.Zoom = z;
			this.ZoomType = zoomType;
		}

		public UnitPoint ScreenToPage(Point pt)
		{
			if (!this.HasCurrentPresenter)
			{
				// Without a presenter there is no mapping, so an empty point or a default screen
				// point is returned.
				return UnitPoint.Empty;
			}

			return this.CurrentPresenter.ScreenToPage(pt);
		}
		public Point PageToScreen(UnitPoint pt)
		{
			if (!this.HasCurrentPresenter)
			{
				return default;
			}

			return this.CurrentPresenter.PageToScreen(pt);
		}

		/// <summary>
		/// Scrolls the view so that the specified page point lies in the center of the control.
		/// </summary>
		public void CenterScrolling2Point(UnitPoint pt)
		{
			if (this.HasCurrentPresenter)
			{
				// Forces layout first so DrawingOffset and the scroll extent reflect the current
				// zoom.
				this.CurrentPresenter.UpdateLayout();
			}

			// Converts the page point from millimetres to scaled WPF units relative to the
			// drawing. The difference from the control center is then added to the offset; for
			// example, a target X of 900, a center of 300 and an offset of 100 give a new offset
			// of 700.
			var target = new Point(pt.AsMm.X * UnitConverter.MmToWpf * this.Zoom - this.DrawingOffset.X, pt.AsMm.Y * UnitConverter.MmToWpf * this.Zoom - this.DrawingOffset.Y);
			var center = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
			var x = this.ScrollViewer.HorizontalOffset + target.X - center.X;
			var y = this.ScrollViewer.VerticalOffset + target.Y - center.Y;
			if (!double.IsNaN(x) && !double.IsNaN(y))
			{
				this.ScrollViewer.ScrollToHorizontalOffset(x);
				this.ScrollViewer.ScrollToVerticalOffset(y);
			}
		}

		/// <summary>
		/// Limits zoom to 0.1 through 10 in editor mode and to MinimumZoom through 10 otherwise;
		/// for example, with a minimum of 0.5 a request of 0.3 gives 0.5.
		/// </summary>
		private double CheckZoom(double zoom)
		{
			if (_EditorMode)
			{
				return Math.Max(.1, Math.Min(10, zoom));
			}

			return Math.Max(this.MinimumZoom, Math.Min(10, zoom));
		}

		
		/// <summary>
		/// Only zooms out: the factor that fits the given size into the viewport is applied only
		/// when it is smaller than the current zoom.
		/// </summary>
		public void ZoomOutToFit(UnitSize size)
		{
			var horizontalRange = Math.Max(0, this.ScrollViewer.ViewportWidth * UnitConverter.WpfToMm / Math.Abs(size.Width.AsMm));
			var verticalRange = Math.Max(0, this.ScrollViewer.ViewportHeight * UnitConverter.WpfToMm / Math.Abs(size.Height.AsMm));
			//round down
			horizontalRange = (int)(100 * horizontalRange) / 100.0;
			verticalRange = (int)(100 * verticalRange) / 100.0;
			var fitZoom = Math.Min(horizontalRange, verticalRange);
			if (this.Zoom > fitZoom)
			{
				this.Zoom = fitZoom;
			}
		}

		/// <summary>
		/// Returns the zoom factors at which the rotated content plus margin fits the RootGrid
		/// width and height, each rounded down to two decimals. Without a report it returns 1 and
		/// 1.
		/// </summary>
		private Size FitZoom(RotateTransform transform)
		{
			var f = new Size(1, 1);
			if (_Page?.Report == null)
			{
				return f;
			}

			var margin = this.HasCurrentPresenter ? CurrentPresenter.PaperSizeMargin : UnitSize.Zero;
			var contentRect = (Vector)this.GetContentRectAsMm().Size * UnitConverter.MmToWpf;
			// Rotating the size vector swaps width and height at 90 degrees, and Math.Abs below
			// removes the sign the rotation introduces.
			var transformedContent = transform.Value.Transform(contentRect);
			var marginVector = (Vector)margin.AsMm * UnitConverter.MmToWpf;
			var horizontalRange = Math.Max(0, (this.RootGrid.ActualWidth - marginVector.X) / Math.Abs(transformedContent.X));
			var verticalRange = Math.Max(0, (this.RootGrid.ActualHeight - marginVector.Y) / Math.Abs(transformedContent.Y));

			//round down
			horizontalRange = (int)(100 * horizontalRange) / 100.0;
			verticalRange = (int)(100 * verticalRange) / 100.0;
			f = new Size(horizontalRange, verticalRange);

			return f;
		}

		private Rect GetContentRectAsMm()
		{
			var mmRect = ReportPagePresenter.CalculateContentRect(this._Page, this.EditorMode);
			return new Rect(mmRect.Item1.AsMm, mmRect.Item2.AsMm);
		}


		public void Repaint() => this.Repaint(false);

		/// <summary>
		/// Forces a repaint of the report view.
		/// </summary>
		/// <param name="immediate">if set to <c>true</c>, forces a immediate repaint of the report.</param>
		public void Repaint(bool immediate)
		{
			// Must be called on the UI thread, because it touches the presenter and timers.
			this.Dispatcher.VerifyAccess();
			if (immediate)
			{
				var presenter = this.CurrentPresenter;
				if (presenter != null)
				{
					presenter.EditorMode = this.EditorMode;
					presenter.Refresh();
				}
				return;
			}
			// The timer is created once and restarted on every call, so repeated calls within 5 ms
			// yield a single refresh.
			if (_RedrawTimer == null)
			{
				_RedrawTimer = new DispatcherTimer(DispatcherPriority.Render, this.Dispatcher) { Interval = TimeSpan.FromMilliseconds(5) };

				_RedrawTimer.Tick += (s, e) =>
				{
					(s as DispatcherTimer)?.Stop();
					var presenter = this.CurrentPresenter;
					Page p = presenter?.Page;
					// The page may have been disposed between scheduling and the tick, in which
					// case the refresh is skipped.
					if (p != null && !p.IsDisposed)
					{
						presenter.EditorMode = this.EditorMode;
						presenter.Refresh();
					}
				};
			}

			_RedrawTimer.Stop();
			_RedrawTimer.Start();
			return;
		}

		/// <summary>
		/// Each call starts a new one-shot 5 ms timer that UpdateHRefDrawing stops. The dirty flag
		/// makes all but the first pending tick do nothing.
		/// </summary>
		public void RepaintHRef()
		{
			_HrefDirty = true;
			DispatcherTimer Timer = new DispatcherTimer(DispatcherPriority.Render, this.Dispatcher) { Interval = TimeSpan.FromMilliseconds(5) };

			Timer.Tick += this.UpdateHRefDrawing;
			Timer.Start();
		}

		/// <summary>
		/// Updates the href drawing.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void UpdateHRefDrawing(object sender, EventArgs e)
		{
			(sender as DispatcherTimer)?.Stop();

			var page = _Page;
			var report = page?.Report;

			// In editor mode, or without a page or report, it returns with the dirty flag still
			// set, so the next allowed call redraws.
			if (!_HrefDirty || this.EditorMode || page == null || report == null)
			{
				return;
			}

			// Opening the group replaces its previous content, so each pass draws the full set of
			// highlights from scratch.
			using (DrawingContext context = _HrefDrawing.Open())
			{
				// Tooltip mode shows a translucent box around the shape under the mouse; otherwise
				// the hovered hyperlink element gets an outline.
				if (this.TooltipActive)
				{
					if (_CurrentTooltip != null)
					{
						var brush = new SolidColorBrush(Colors.Black) { Opacity = 0.2 };
						// The pen thickness is divided by Zoom, so at zoom 2 the stroke in page
						// units is half as thick.
						var pen = new Pen(Brushes.Black, 0.396875 / this.Zoom);
						var geometry = _CurrentTooltip.GetOutline(this.Zoom);
						var rect = geometry.Bounds;
						// Guidelines offset by half the pen width snap the outline edges to device
						// pixels.
						context.PushGuidelineSet(new GuidelineSet(new[] { rect.Left - pen.Thickness / 2, rect.Right - pen.Thickness / 2 }, new[] { rect.Top - pen.Thickness / 2, rect.Bottom - pen.Thickness / 2 }));
						context.DrawGeometry(brush, pen, geometry);
						context.Pop();
					}
				}
				else if (_HrefElem != null)
				{
					// Disabled interactive elements get no outline; every other element does.
					if (!(_HrefElem is InteractiveElement) || ((InteractiveElement)_HrefElem).Enabled)
					{
						var pen = new Pen(new SolidColorBrush(SystemColors.ActiveBorderColor), 0.26458333333333334 / this.Zoom);
						// The element path is in element coordinates, so its global transform is
						// pushed first and popped after the guideline set.
						context.PushTransform(_HrefElem.GlobalRenderTransform);
						context.PushGuidelineSet(
							new GuidelineSet(
								new[] { _HrefElem.ElementPath.Bounds.Left - pen.Thickness / 2, _HrefElem.ElementPath.Bounds.Right - pen.Thickness / 2 },
								new[] { _HrefElem.ElementPath.Bounds.Top - pen.Thickness / 2, _HrefElem.ElementPath.Bounds.Bottom - pen.Thickness / 2 }));
						context.DrawGeometry(null, pen, _HrefElem.ElementPath);
						context.Pop();
						context.Pop();
					}
				}

				// Highlights from the service are drawn after the hover outline, in either mode.
				if (this.TooltipHighlightingService?.HighlightedTooltipShapes != null)
				{
					foreach (var shape in this.TooltipHighlightingService.HighlightedTooltipShapes)
					{
						var pen = new Pen(shape.DesiredBorderBrush, 0.26458333333333334 / this.Zoom);
						pen.Freeze();

						context.DrawGeometry(shape.DesiredFillBrush, pen, shape.GetOutline(this.Zoom));
					}
				}
			}
			_HrefDirty = false;
		}

		/// <summary>
		/// Builds the drawing objects.
		/// </summary>
		private void RebuildOverlay()
		{
			// Without a page there is no presenter to show the overlay, so nothing is rebuilt.
			if (_Page == null)
			{
				return;
			}

			using (DrawingContext dc = _OverlayDrawing.Open())
			{
				dc.DrawDrawing(this._Overlay);
				dc.DrawDrawing(_HrefDrawing);
			}
		}

		/// <summary>
		/// Shows the tooltip of the nearest shape to the mouse, optionally only within
		/// minimumDistance. It returns true when one is shown, so the caller can mark the mouse
		/// event handled.
		/// </summary>
		private bool ShowTooltip(UnitValue? minimumDistance = null)
		{
			if (_Page == null)
			{
				return false;
			}

			try
			{
				var caption = WOControls.VisualTreeHelperEx.FindAncestorByType<Window>(this);
				// Previous location subscriptions are dropped and recreated for the current window
				// and overlay container, so moving either raises WindowLocationChanged.
				this._Subscription?.Dispose();
				this._Subscription = new CompositeDisposable();
				if (caption != null)
				{
					_Subscription.Add(Observable.FromEventPattern(caption, nameof(caption.LocationChanged)).ObserveOnDispatcher().Subscribe(s => Window_LocationChanged()));
				}

				var overlayContainer = WOControls.VisualTreeHelperEx.FindAncestorByType<OverlayContainer>(this);
				if (overlayContainer != null)
				{
					// Overlay movement events are sampled every 100 ms, so a continuous drag
					// raises at most about ten notifications a second.
					_Subscription.Add(Observable.FromEventPattern(overlayContainer, nameof(overlayContainer.LocationChanged)).Sample(TimeSpan.FromMilliseconds(100)).ObserveOnDispatcher().Subscribe(s => Window_LocationChanged()));
				}

				var pt = this.ScreenToPage(Mouse.GetPosition(this));

				var toolTipProvider = this.GetTooltipProvider(pt, minimumDistance);

				var tooltipProvider = toolTipProvider.provider;
				var shape = toolTipProvider.shape;
				if (tooltipProvider != null && shape != null)
				{
					this.Focus();
					this.TooltipManager.ShowTooltip(shape.GetTooltip(), shape, tooltipProvider.TooltipPointDetermination);
					return true;
				}
			}
			catch (Exception ex)
			{
				// Failures are logged and reported as no tooltip shown, so a faulty provider does
				// not break mouse handling.
				Log.Error("Error showing tooltip: " + ex.Message, ex);
			}
			return false;
		}

		/// <summary>
		/// Scans every cached shape and returns the closest one with its provider. With no limit
		/// any shape qualifies; with 20 mm, only shapes nearer than that.
		/// </summary>
		private (ITooltipProvider provider, TooltipShape shape) GetTooltipProvider(UnitPoint pt, UnitValue? minimumDistance = null)
		{
			var tooltipProviderFactory = this.TooltipProviderFactory;
			if (_Page == null || tooltipProviderFactory == null)
			{
				return (null, null);
			}

			ITooltipProvider closestProvider = null;
			TooltipShape closestShape = null;

			// The provider list is built on first use and kept until ClearTooltips or a page
			// change resets it.
			var tooltips = this._Tooltips ?? (this._Tooltips = tooltipProviderFactory.GetTooltipProviderList(_Page, ToolTipShapesFilterType.All));

			minimumDistance = minimumDistance ?? new UnitValue(double.MaxValue, PageUnit.Mm);

			foreach (var item in tooltips)
			{
				foreach (var shape in item.Value)
				{
					var distance = shape.DistanceTo(pt);
					// Strict less-than keeps the first shape found when distances are equal.
					if (distance < minimumDistance)
					{
						minimumDistance = distance;
						closestShape = shape;
						closestProvider = item.Key;
					}
				}
			}

			return (closestProvider, closestShape);
		}

		/// <summary>
		/// Information about the tooltip cache needs to be reset.
		/// </summary>
		private void ClearTooltips()
		{
			this._Tooltips = null;
		}

		/// <summary>
		/// Updates href color when mouse is over a link.
		/// </summary>
		public void UpdateHyperRef()
		{
			if (!this.EditorMode && this.IsVisible && _Page != null)
			{
				// Called for its side effect of updating _HrefElem and the hover drawing; the
				// returned cursor is ignored here.
				this.GetCurrentHyperRefCursor(this.ScreenToPage(Mouse.GetPosition(this)));
			}
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new WpfPageViewerAutomationPeer(this);
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			var cursor = this.Cursor;
			var leftPressed = e.LeftButton == MouseButtonState.Pressed;
			var rightPressed = e.RightButton == MouseButtonState.Pressed;
			var middlePressed = e.MiddleButton == MouseButtonState.Pressed;
			// Panning by chord, either the middle button or left and right together, only applies
			// when AutoHand is off.
			var movePressed = !this.AutoHand && (middlePressed || leftPressed && rightPressed);
			if (!this.EditorMode && _Page != null)
			{
				var oldTooltip = _CurrentTooltip;
				// The current tooltip is recomputed on each move; a change from the previous one
				// triggers a hover redraw below.
				_CurrentTooltip = null;

				var pt = this.ScreenToPage(e.GetPosition(this));
				if (this.TooltipActive)
				{
					cursor = Cursors.Help;
					if (_Page != null)
					{
						_CurrentTooltip = this.GetTooltipProvider(this.ScreenToPage(e.GetPosition(this))).shape;
					}
				}
				else if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
				{
					cursor = this.GetCurrentHyperRefCursor(pt);
				}
				if (oldTooltip != _CurrentTooltip)
				{
					this.RepaintHRef();
				}
			}
			// Hand panning is only offered when no tooltip or link is under the mouse, panning is
			// enabled and the page does not fit entirely.
			if (_CurrentTooltip == null && this._HrefElem == null && (this.AutoHand || movePressed) && !this.WholePageVisible() && this.Cursor != Cursors.Help)
			{
				if (leftPressed || movePressed)
				{
					cursor = CustomCursors.ClosedHand;
				}
				else
				{
					cursor = CustomCursors.OpenHand;
				}

				if (leftPressed || movePressed)
				{
					if (_HandClickPoint != default)
					{
						var current = e.GetPosition(this);
						// Scrolls by the mouse movement since the last event; for example, moving
						// 15 pixels left adds 15 to the horizontal offset. Values are rounded to
						// whole pixels.
						var x = this.ScrollViewer.HorizontalOffset + _HandClickPoint.X - current.X;
						x = Math.Round(x);
						var y = this.ScrollViewer.VerticalOffset + _HandClickPoint.Y - current.Y;
						y = Math.Round(y);
						if (!x.IsEqualTo(this.ScrollViewer.HorizontalOffset))
						{
							this.ScrollViewer.ScrollToHorizontalOffset(x);
						}

						if (!y.IsEqualTo(this.ScrollViewer.VerticalOffset))
						{
							this.ScrollViewer.ScrollToVerticalOffset(y);
						}

						// The reference point advances on each move, so the deltas do not add up
						// from the original press.
						_HandClickPoint = current;
						e.Handled = true;
						this.UpdateHRefDrawing(this, e);
					}
				}
			}
			this.Cursor = cursor;
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			if (_Page == null)
			{
				return;
			}
			this.Focus();
			// Starts a possible hand drag from this point; OnPreviewMouseMove uses it and
			// OnMouseUp clears it.
			this._HandClickPoint = e.GetPosition(this);
			this.HandleMouseDown(this.ScreenToPage(e.GetPosition(this)), e.ChangedButton);
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);
			if (_Page == null)
			{
				return;
			}

			// A left click in tooltip mode opens a tooltip, except on the scroll bars; the event
			// is handled only if a tooltip actually appeared.
			if (e.ChangedButton == MouseButton.Left && this.TooltipActive && !this.EditorMode && !IsRaisedByScrollBar(e))
			{
				e.Handled = this.ShowTooltip();
			}
		}

		/// <summary>
		/// Shared by mouse down and touch down. The changed button counts as pressed even if the
		/// device state has not caught up, which is how a touch maps to a left press.
		/// </summary>
		private void HandleMouseDown(UnitPoint pt, MouseButton changedButton)
		{
			var leftPressed = Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed || changedButton==MouseButton.Left;
			var rightPressed = Mouse.PrimaryDevice.RightButton == MouseButtonState.Pressed || changedButton==MouseButton.Right;
			var middlePressed = Mouse.PrimaryDevice.MiddleButton == MouseButtonState.Pressed || changedButton==MouseButton.Middle;

			var movePressed = !this.AutoHand && (middlePressed || leftPressed && rightPressed);

			if (this.TooltipActive || (!leftPressed && !movePressed))
			{
				return;
			}

			var cursor = this.Cursor;
			if (!EditorMode)
			{
				cursor = this.GetCurrentHyperRefCursor(pt);
				// Remembers which link was pressed, so HandleMouseUp runs it only when released
				// over the same element.
				_CapturedHrefElem = _HrefElem;
			}

			if(_HrefElem == null && (this.AutoHand || movePressed) && !this.WholePageVisible())
			{
				cursor = CustomCursors.OpenHand;
			}
			this.Cursor = cursor;
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			_HandClickPoint=default;
			if (_Page != null)
			{
				this.HandleMouseUp(this.ScreenToPage(e.GetPosition(this)), e.ChangedButton);
			}
		}

		/// <summary>
		/// Async void because it is called from event handlers. After the await, the cursor is
		/// recomputed so it reflects the state after the actions ran.
		/// </summary>
		private async void HandleMouseUp(UnitPoint pt, MouseButton changedButton)
		{
			if (!this.EditorMode)
			{
				if (changedButton == MouseButton.Left)
				{
					if (!this.TooltipActive)
					{
						this.GetCurrentHyperRefCursor(pt);
						// Runs links only when the element under the mouse on release is the one
						// captured on press and it has at least one action.
						if (this._HrefElem != null && this._HrefElem == this._CapturedHrefElem && this._HrefElem.HyperRef.Length > 0)
						{
							var toExecute = this._HrefElem;
							// Both references are cleared before running, so a nested mouse event
							// does not run the same element again.
							this._HrefElem = null;
							this._CapturedHrefElem = null;
							if (toExecute.Page is MasterPage masterPage)
							{
								// Elements of a master page run with the current page set as the
								// virtual page for the duration, and the using block restores it
								// afterwards.
								using(masterPage.SetVirtualPage(this._Page))
								{
									await this.ExecuteHyperRefActionAsync(toExecute);
								}
							}
							else
							{
								await this.ExecuteHyperRefActionAsync(toExecute);
							}

							this.GetCurrentHyperRefCursor(pt);
						}
					}

					var leftPressed = Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed || changedButton == MouseButton.Left;
					var rightPressed = Mouse.PrimaryDevice.RightButton == MouseButtonState.Pressed || changedButton == MouseButton.Right;
					var middlePressed = Mouse.PrimaryDevice.MiddleButton == MouseButtonState.Pressed || changedButton == MouseButton.Middle;

					var movePressed = !this.AutoHand && (middlePressed || leftPressed && rightPressed);
					if (this.Cursor != Cursors.Help)
					{
						if ((this.AutoHand || movePressed) && !this.WholePageVisible())
						{
							this.Cursor = CustomCursors.OpenHand;
						}
						else
						{
							this.Cursor = Cursors.Arrow;
						}
					}
				}
				else if (changedButton == MouseButton.Right)
				{
					// A right click opens a pinned tooltip at the point if one exists; otherwise
					// it opens the element's runtime modifier when its type has the attribute, or
					// an empty pinned popup.
					var tooltip = this.TooltipManager.GetPinnedTooltip(pt);
					if (tooltip == null && !this.TooltipActive && _Page != null && this.ShowElementPopups)
					{
						var element = ElementFinder.Find(this._Page, pt, this.Zoom,true, true);
						if (element != null && Attribute.IsDefined(element.GetType(), typeof(Attributes.RuntimeModifierAttribute), true))
						{
							this.DisplayRuntimeModifier(element);
						}
						else
						{
							this.TooltipManager.ShowPinnedTooltipPopup(null);
						}
					}
					else
					{
						this.TooltipManager.ShowPinnedTooltipPopup(tooltip);
					}
				}
			}
			else if (changedButton == MouseButton.Middle || (changedButton == MouseButton.Left && Mouse.PrimaryDevice.RightButton == MouseButtonState.Pressed || changedButton == MouseButton.Right && Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed))
			{
				this.Cursor = Cursors.SizeAll;
			}
		}

		/// <summary>
		/// Returns null if the context cannot be built, and logs why; ExecuteHyperRefActionAsync
		/// then runs nothing.
		/// </summary>
		private static IHyperRefExecutionContext CreateExecutionContext(Element.Element ownerElement)
		{
			try
			{
				return new ElementHyperRefExecutionContext(ownerElement);
			}
			catch (Exception e)
			{
				Log.Error("Could not create HyperRefExecutionContext", e);
				return null;
			}
		}

		private async Task ExecuteHyperRefActionAsync(Element.Element hyperRefElement)
		{
			var context = CreateExecutionContext(hyperRefElement);
			if (context == null)
			{
				return;
			}
			await ExecuteHyperRefActionsAsync(context);
		}

		/// <summary>
		/// Runs the element's actions in order and stops at the first failure. Quick actions run
		/// inline with a fresh Notifier and a token that is never cancelled. Long-running ones are
		/// wrapped in a BackgroundTaskMessage with a localized progress caption.
		/// </summary>
		private static async Task ExecuteHyperRefActionsAsync(IHyperRefExecutionContext context)
		{
			var hyperRefActions = context.OwnerElement.HyperRef;

			for (var i = 0; i < hyperRefActions.Length; i++)
			{
				var href = hyperRefActions[i];
				if (!href.IsLongRunning)
				{
					if (!await ExecuteHyperRefActionAsync(href, context, new Notifier(), new CancellationToken()))
					{
						break;
					}
					continue;
				}

				var busyDescription = ResourceHelper.Format<AsyncMessageBase>("ProgressCaption", href.Description);
				var hyperRefActionFailedOrAborted = false;
				// The closure writes the flag that is checked after SendAsync returns;
				// cancellation before or after running counts as failed or aborted.
				var message = new BackgroundTaskMessage(async (notifier, cancelToken) =>
				{
					try
					{
						// check if it makes sense to execute the action
						// the execution might have been CANCELLED first or
						// the action might be IGNORED due to a failed pre-condition.
						cancelToken.ThrowIfCancellationRequested();

						var executionResult = await ExecuteHyperRefActionAsync(href, context, notifier, cancelToken);
						hyperRefActionFailedOrAborted = !executionResult;

						cancelToken.ThrowIfCancellationRequested();
					}
					catch (OperationCanceledException)
					{
						hyperRefActionFailedOrAborted = true;
					}
				}, busyDescription);

				await context.Messenger.SendAsync(message);

				// it does not make sense to execute the other actions in such a case.
				if (hyperRefActionFailedOrAborted)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Turns any exception from the action into a log entry plus an error notification and
		/// returns false, so the loop above can stop.
		/// </summary>
		private static async Task<bool> ExecuteHyperRefActionAsync(HyperRefAction href, IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
		{
			try
			{
				await href.ExecuteAsync(context, notifier, cancelToken);
				return true;
			}
			catch (Exception e)
			{
				Log.Error("Exception while executing HyperRefAction: " + href.GetType().Name, e);
				var errorMessage = ResourceHelper.Format<HyperRefAction>("HyperRefError_Text", href.Description, e.GetBaseException().Message);
				context.Messenger.Send(new NotificationMessage(NotificationMessageType.Error, errorMessage, true));
				return false;
			}
		}

		/// <summary>
		/// Handles the LocationChanged event of the parent <see cref="Window"/>.
		/// </summary>
		private void Window_LocationChanged()
		{
			this.WindowLocationChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Opens the element's runtime modifier as an overlay. It requires the attribute on the
		/// element type, a Messenger and a modifier from the provider; otherwise it returns
		/// silently.
		/// </summary>
		public void DisplayRuntimeModifier(Element.Element element, TooltipHyperLinkData data = null)
		{
			if (element == null || this.Messenger == null || !Attribute.IsDefined(element.GetType(), typeof(Attributes.RuntimeModifierAttribute), true))
			{
				return;
			}

			var runtimeModifierFactory = _RuntimeModifierProvider?.GetRuntimeModifier(element, this.Messenger);
			if (runtimeModifierFactory == null)
			{
				return;
			}
			var caption = element.DisplayName;
			// When tooltip data is given, only entities on its characteristic path count. One
			// entity adds its name to the caption; several add their count with the localized
			// word.
			var entities = this._DataBindingService.GetEntities(element, false).Where(entity => data == null || entity.Path.Equals(data.CharacteristicPath)).ToList();
			if (entities.IsSingle())
			{
				caption = caption + " (" + entities[0].Name + ")";
			}
			else if (entities.IsMultiple())
			{
				caption = $"{caption} ({entities.Count} {ResourceHelper.Get<WpfPageViewer>("Characteristics")})";
			}
			var icon = Attributes.IconAttribute.GetIconFor(element.GetType());
			// The modifier gets the highlighting service and link data only if it implements the
			// matching consumer interface.
			if (runtimeModifierFactory is ITooltipHighlightingServiceConsumer runtimeModifier)
			{
				runtimeModifier.HighlightingService = this.TooltipHighlightingService;
			}

			if (runtimeModifierFactory is ITooltipHyperLinkDataConsumer dataConsumer)
			{
				dataConsumer.HyperLinkData = data;
			}
			var message = new RequestOverlayMessage(runtimeModifierFactory, result =>
			{
				// The page is repainted when the overlay returns a result, so changes made by the
				// modifier become visible.
				this.Repaint();
			}, true) { Title = caption, Icon = icon?.IconWpf16, ShowButtons = false };

			//close open tooltips
			element.Page?.Report?.HyperRefActionHandler.HyperRefExecutionMessenger.Send(new CloseTooltipMessage());

			this.Messenger.Send(message);
		}

		/// <summary>
		/// Overridden OnMouseWheel implementation, that realizes the mapping of the mouse wheel to the control zoom.
		/// </summary>
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
		{
			if (this._Page != null && Keyboard.Modifiers == ModifierKeys.Control)
			{
				// With Ctrl alone held, each wheel notch changes zoom by Delta/1000; a delta of
				// 120 adds 0.12 before clamping.
				var z = this.CheckZoom(this.Zoom + e.Delta / 1000.0);
				this.ZoomAtPoint(this.ScreenToPage(e.GetPosition(this)), z);
				e.Handled = true;
			}
			base.OnPreviewMouseWheel(e);
		}

		/// <summary>
		/// Zooms while keeping the given page point steady on screen by recentering the view after
		/// the zoom change; changes below 1e-4 are ignored.
		/// </summary>
		private void ZoomAtPoint(UnitPoint pt, double newZoom)
		{
			if (newZoom.IsEqualTo(this.Zoom, 1e-4))
			{
				return;
			}

			// The current view center is captured before zooming, because ScreenToPage depends on
			// the zoom.
			var innerCenter = this.ScreenToPage(new Point(this.ActualWidth / 2, this.ActualHeight / 2));
			var reportRectangle = this.GetContentRectAsMm();
			//shift coordinate system
			pt -= new UnitPoint(reportRectangle.Location, PageUnit.Mm);

			var oldZoom = this.Zoom;
			//set zoom
			this.ZoomType = PageViewerZoomType.Default;
			this.Zoom = newZoom;
			// Factor is old zoom over new zoom; for example, zooming from 1 to 2 gives 0.5.
			var factor = oldZoom / this.Zoom;
			//if we don't have notable differences we don't need to move
			if (factor.IsEqualTo(1, 1e-3))
			{
				return;
			}

			// recentered = pt - factor * (pt - innerCenter)
			var backshift = new UnitPoint(pt.X - factor * (pt.X - innerCenter.X), pt.Y - factor * (pt.Y - innerCenter.Y));

			this.CenterScrolling2Point(backshift);
		}

		/// <summary>
		/// Handles the KeyDown event of the control.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (!e.Handled && !this.EditorMode && _Page != null)
			{
				// Holding Ctrl enables tooltip mode through TooltipActive, so the help cursor
				// shows it right away.
				if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
				{
					this.Cursor = Cursors.Help;
				}
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Handles the KeyUp event of the control.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (!e.Handled && !this.EditorMode && _Page != null)
			{
				if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
				{
					// Releasing Ctrl restores the hand cursor when panning is possible and no link
					// is hovered, and the arrow otherwise.
					if (this._HrefElem == null && this.AutoHand && !this.WholePageVisible())
					{
						this.Cursor = CustomCursors.OpenHand;
					}
					else
					{
						this.Cursor = Cursors.Arrow;
					}
				}
			}
			base.OnKeyDown(e);
		}

		private void UpdateView()
		{
			// Calls from other threads are marshalled synchronously to the UI thread.
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(() => { this.UpdateView(); });
				return;
			}

			if (_Updating)
			{
				return;
			}
			_Updating = true;
			try
			{
				if (_Page != null && this.HasCurrentPresenter)
				{
					// Rotation centers follow the current ScrollViewer size so the fit calculation
					// and later rotations use the visible middle.
					this._AnimationReportPageRotation.CenterX = this.ScrollViewer.ActualWidth / 2;
					this._AnimationReportPageRotation.CenterY = this.ScrollViewer.ActualHeight / 2;

					var transform = new RotateTransform(this.ReportRotationAngle, this._AnimationReportPageRotation.CenterX, this._AnimationReportPageRotation.CenterY);
					// Default mode keeps the current zoom; the other modes set it from FitZoom for
					// the current rotation.
					switch (this.ZoomType)
					{
						case PageViewerZoomType.ToHeight:
							this.Zoom = this.FitZoom(transform).Height;
							break;
						case PageViewerZoomType.ToWidth:
							this.Zoom = this.FitZoom(transform).Width;
							break;
						case PageViewerZoomType.Fit:
							var z = this.FitZoom(transform);
							this.Zoom = Math.Min(z.Width, z.Height);
							break;
					}
				}

				// The hyperlink drawing is refreshed after every update because the outline widths
				// depend on zoom.
				this.RepaintHRef();
			}
			finally
			{
				_Updating = false;
			}
		}

		/// <summary>
		/// Gets a cursor for the hyper ref link that is located at the specified position.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns>The cursor file.</returns>
		private Cursor GetCurrentHyperRefCursor(UnitPoint pt)
		{
			// Besides returning the cursor, it updates _HrefElem. A change of element redraws the
			// outline and schedules the description tooltip.
			var cursor = Cursors.Arrow;

			var oldHrefElem = _HrefElem;
			// don't change the _HrefElem variable if tooltip should visible 
			if (!this.TooltipActive &&  _Page != null)
			{
				_HrefElem = this.FindHyperRefElementAtPosition(pt);

				if (_HrefElem != null && _HrefElem.HyperRef.Length > 0)
				{
					cursor = Cursors.Hand;
				}
			}
			else
			{
				_HrefElem = null;
			}

			// ReportString could be have a HyperRef and can be interactive, so the Interactive Element deactivate the hyperRef
			if (_HrefElem is InteractiveElement)
			{
				cursor = Cursors.Arrow;
				_HrefElem = null;
			}

			if (!Equals(oldHrefElem, _HrefElem))
			{
				this.RepaintHRef();
				this.ShowHrefTooltip(_HrefElem);
			}

			return cursor;
		}

		private void ShowHrefTooltip(Element.Element hrefElem)
		{
			_TooltipTimer.Hide();

			var presentationSource = PresentationSource.FromVisual(this);
			// Also returns when the control is no longer attached to a presentation source, since
			// PointToScreen would fail then.
			if (hrefElem == null || presentationSource == null) // Don't throw if this method was called after the owner Window was already closed.
			{
				return;
			}

			var info = GetHyperRefDescription(hrefElem);
			if (String.IsNullOrEmpty(info))
			{
				return;
			}

			var rect = hrefElem.GetBounds(BoundsReference.Local);
			// The anchor is 1.5/Zoom mm below the element's bottom left corner, converted from
			// element coordinates to page, control and finally screen pixels.
			var position = this.PointToScreen(this.PageToScreen(hrefElem.Element2Global(new UnitPoint(rect.Left, rect.Bottom + 1.5 / this.Zoom, PageUnit.Mm), false)));

			var toolTip = new ToolTip
			{
				Placement = PlacementMode.Absolute,
				Content = info,
				HorizontalOffset = position.X * 96.0 / Globals.Globals.DpiX,
				VerticalOffset = position.Y * 96.0 / Globals.Globals.DpiY
			};

			_TooltipTimer.Show(toolTip);
		}

		private static string GetHyperRefDescription(Element.Element element)
		{
			if (element == null || element.HyperRef.Length < 1)
			{
				return ResourceHelper.Get<HyperRefAction>("None");
			}

			// Duplicate actions are listed once, each on its own line.
			return String.Join(Environment.NewLine, element.HyperRef.Distinct().Select(href => href.ToString(element)));
		}

		private static bool HasHyperRefAction(Element.Element element)
		{
			// Hidden elements never count as hyperlink targets, even if they carry actions.
			return element.IsVisible(false, ReportRenderOptions.Display) && element.HyperRef.Length > 0;
		}

		/// <summary>
		/// Starts at the element hit at the point and walks up its parents to the first visible one
		/// with actions. If none is found, the same search runs on the master page when the page
		/// uses one.
		/// </summary>
		private Element.Element FindHyperRefElementAtPosition(UnitPoint pt)
		{
			var page = _Page;
			if (page == null || page.IsDisposed)
			{
				return null;
			}

			var target = ElementFinder.Find(page, pt, this.Zoom, true, true);

			for (; target != null && !HasHyperRefAction(target); target = target.Parent)
			{
			}

			var report = page.Report;
			if (target == null && report != null && page.UseMasterPage)
			{
				target = ElementFinder.Find(report.MasterPage, pt, this.Zoom, true, true);

				for (; target != null && !HasHyperRefAction(target); target = target.Parent)
				{
				}
			}

			if (target == null || target.HyperRef.Length < 1)
			{
				return null;
			}

			return target;
		}

		/// <summary>
		/// Checks if the whole page fits into the control.
		/// </summary>
		/// <returns>True if the page fits into the control, false otherwise.</returns>
		private bool WholePageVisible()
		{
			// The page counts as fully visible when neither preferred dimension exceeds the
			// control; NaN sizes also count as visible.
			return !(this.PreferredControlSize.Width > this.ActualWidth) && !(this.PreferredControlSize.Height > this.ActualHeight);
		}


		private void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (!_EditorMode)
			{
				// Outside editor mode, every scroll updates ViewRectangle so bound views can
				// follow.
				this.CalculateScrollViewRectangle();
			}
			this.DrawingOffsetChanged?.Invoke(this, EventArgs.Empty);
		}

		private void CalculateScrollViewRectangle()
		{
			// An empty extent would divide by zero, so the rectangle keeps its last value.
			if (this.ScrollViewer.ExtentHeight.IsLessThanOrEqualTo(0) || this.ScrollViewer.ExtentWidth.IsLessThanOrEqualTo(0))
			{
				return;
			}

			// Offsets and viewport become fractions of the extent; an offset of 200 and a viewport
			// of 500 in an extent of 1000 give X 0.2 and width 0.5.
			var x = this.ScrollViewer.HorizontalOffset / this.ScrollViewer.ExtentWidth;
			var y = this.ScrollViewer.VerticalOffset / this.ScrollViewer.ExtentHeight;
			var viewportWidth = this.ScrollViewer.ViewportWidth / this.ScrollViewer.ExtentWidth;
			var viewportHeight = this.ScrollViewer.ViewportHeight / this.ScrollViewer.ExtentHeight;
			// When the viewport covers the whole extent, the size is reported as zero.
			if(viewportHeight.IsEqualTo(1) && viewportWidth.IsEqualTo(1))
			{
				viewportHeight = viewportWidth = 0;
			}

			this.ViewRectangle = new Rect(x, y, viewportWidth, viewportHeight);
		}


		private void ObjectChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				// Change events from other threads are replayed on the UI thread at render
				// priority.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new PropertyChangedEventHandler(this.ObjectChanged), sender, e);
				return;
			}

			// Any change can move or alter tooltip shapes, so the cached list is discarded.
			this.ClearTooltips();
			// A change of this property only affects tooltips, so open and pinned tooltips for the
			// page are removed instead of repainting the page.
			if (e.PropertyName == "CadTooltipName")
			{
				this.TooltipManager.HideTooltip();
				this.TooltipManager.RemovePinnedTooltips(((Element.Element)sender).Page);
			}
			else
			{
				this.Repaint();
			}
			this.RepaintHRef();
		}

		private void PageTemplateChanged(object sender, EventArgs e)
		{
			// Events from a page that is no longer shown are ignored, as are template changes on a
			// page without a report.
			if (sender != _Page || _Page.Report == null)
			{
				return;
			}

			this.UpdateView();
		}

		private void PageSizeChanged(object sender, EventArgs e)
		{
			if (sender != _Page)
			{
				return;
			}

			this.UpdateView();
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			// Fit factors depend on RootGrid's size, so both the zoom and the minimum zoom are
			// recomputed after a resize.
			this.UpdateView();
			this.UpdateMinimumZoom();
		}

		private void Presenter_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
		{
			// A pinch starts from the current zoom; the timer is created stopped and started by
			// the first delta.
			_TouchZoom = Zoom;
			var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Render, this.TouchTimer_Elapsed, this.Dispatcher) { Interval = TimeSpan.FromMilliseconds(50) };

			timer.Stop();
			_TouchTimer = timer;
			// Manipulation positions are reported relative to this control, matching the
			// ScreenToPage conversions.
			e.ManipulationContainer = this;
			e.Mode = ManipulationModes.TranslateX | ManipulationModes.TranslateY | ManipulationModes.Scale;
		}

		private void Presenter_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
			// The larger of the two scale factors drives the zoom, so uneven pinches still zoom.
			_TouchZoom *= Math.Max(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.Y);
			// The pinch center is fixed at the first two-finger delta and not moved as the fingers
			// travel.
			if (e.Manipulators.Count() == 2 && !_TouchZoomCenter.HasValue)
			{
				var center1 = this.ScreenToPage(e.Manipulators.First().GetPosition(this));
				var center2 = this.ScreenToPage(e.Manipulators.Last().GetPosition(this));
				_TouchZoomCenter = center1 + (center2 - center1) / 2;
			}

			// Zoom is applied by the timer at most every 50 ms rather than on every delta.
			_TouchTimer?.Start();

			// Movements of 0.1 units or less are ignored to avoid jitter while pinching.
			if (Math.Abs(e.DeltaManipulation.Translation.X).IsGreaterThan(0.1))
			{
				this.ScrollViewer.ScrollToHorizontalOffset(this.ScrollViewer.HorizontalOffset - e.DeltaManipulation.Translation.X);
			}

			if (Math.Abs(e.DeltaManipulation.Translation.Y).IsGreaterThan(0.1))
			{
				this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.VerticalOffset - e.DeltaManipulation.Translation.Y);
			}
		}

		private void Presenter_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
		{
			// Sets deceleration for translation and expansion inertia, and marks the event
			// handled.
			e.TranslationBehavior.DesiredDeceleration = 0.00096;
			e.ExpansionBehavior.DesiredDeceleration = 9.600000000000001e-6;
			e.Handled = true;
		}

		private void Presenter_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			this._TouchTimer?.Stop();
			this._TouchTimer = null;
			// Applies any remaining pinch zoom once the gesture and its inertia end.
			if(this._TouchZoomCenter.HasValue && !this._TouchZoom.IsEqualTo(this.Zoom))
			{
				this.ZoomAtPoint(_TouchZoomCenter.Value, _TouchZoom);
			}
		}


		private void TouchTimer_Elapsed(object sender, EventArgs e)
		{
			var timer = sender as DispatcherTimer;
			var zoom = _TouchZoom;
			var center = _TouchZoomCenter;
			// Zoom differences of 0.01 or less are skipped to avoid recentering for tiny changes.
			if (center != null && Math.Abs(zoom - this.Zoom).IsGreaterThan(0.01))
			{
				this.ZoomAtPoint(center.Value, zoom);
			}

			if (timer == null)
			{
				return;
			}

			// The timer stops after one tick; the next manipulation delta starts it again.
			timer.Stop();
		}

		private  void Presenter_TouchDown(object sender, TouchEventArgs e)
		{
			// Only touches on the current presenter's drawing element count; events from an old
			// presenter are ignored.
			if (sender != this.CurrentPresenter?.ReportPageDrawingElement)
			{
				return;
			}
			_TouchZoomCenter = null;
			var doubleTapInterval = e.Timestamp - _LastTouchTimestamp;
			var doubleTapDistance = (_LastTouchPoint - e.GetTouchPoint(this).Position).Length;
			// A second tap within the system double-click time and closer than 20 units switches
			// to Fit; any other tap acts as a left mouse press.
			if (doubleTapInterval < System.Windows.Forms.SystemInformation.DoubleClickTime && doubleTapDistance.IsLessThan(20))
			{
				this.ZoomType = PageViewerZoomType.Fit;
			}
			else
			{
				var pt = this.ScreenToPage(e.GetTouchPoint(this).Position);
				this.HandleMouseDown(pt, MouseButton.Left);
			}

			_LastTouchPoint = e.GetTouchPoint(this).Position;
			_LastTouchTimestamp = e.Timestamp;
		}

		private void Presenter_TouchUp(object sender, TouchEventArgs e)
		{
			if (sender != this.CurrentPresenter?.ReportPageDrawingElement)
			{
				return;
			}

			// The interval is measured from the matching touch down, recorded in
			// Presenter_TouchDown.
			var timestampDiff = e.Timestamp - _LastTouchTimestamp;
			// Touches that move 20 units or more are treated as drags and skip tap handling.
			if (!(_LastTouchPoint - e.GetTouchPoint(this).Position).Length.IsLessThan(20))
			{
				return;
			}

			// A short tap opens the nearest tooltip within 20 mm when no link is there, and
			// otherwise runs the link. A long press acts as a right click. An interval exactly
			// equal to the double-click time does neither.
			if (timestampDiff < System.Windows.Forms.SystemInformation.DoubleClickTime)
			{
				var pt = this.ScreenToPage(e.GetTouchPoint(this).Position);
				// Show Tooltip if no hyperlink is found.
				if (this.FindHyperRefElementAtPosition(pt) == null && !this._EditorMode)
				{
					this.ShowTooltip(new UnitValue(20.0, PageUnit.Mm));
					this.RepaintHRef();
				}
				else
				{
					this.HandleMouseUp(pt, MouseButton.Left);
				}
			}
			else if (timestampDiff > System.Windows.Forms.SystemInformation.DoubleClickTime)
			{
				this.HandleMouseUp(this.ScreenToPage(e.GetTouchPoint(this).Position), MouseButton.Right);
			}
		}

		private static bool IsRaisedByScrollBar(RoutedEventArgs e)
		{
			if (!(e.OriginalSource is DependencyObject originalSource))
			{
				return false;
			}

			// Clicks on a scroll bar or inside one do not open tooltips.
			return originalSource is ScrollBar || originalSource.GetVisualParent<ScrollBar>() != null;
		}

		#region Dispose

		/// <summary>
		/// The dispose
		/// </summary>
		/// <see cref="IDisposable.Dispose()"/>
		public void Dispose()
		{
			// Stops pending repaints, drops window subscriptions and detaches from the current
			// page before clearing the hyperlink references.
			this._RedrawTimer?.Stop();
			this._Subscription?.Dispose();
			if (_Page != null)
			{
				this.ReleasePage(this._Page, EventArgs.Empty);
			}
			_HrefElem = null;
			_CapturedHrefElem = null;
		}

		#endregion
	}
}
