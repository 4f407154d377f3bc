/*
 * Shows an element's tooltip content in a separate WPF window next to a page viewer, and draws a
 * guide from the tooltip's shape to the dialog onto the viewer's overlay. Setting ElementTooltip
 * rebuilds the window content through UpdateContent. Setting PageViewerControl hooks the viewer's
 * zoom, scroll and window-move events. Those events, plus the dialog's own size and location
 * changes, all lead to OnDialogLocationChanged, which redraws the shared _TooltipLineOverlay and
 * refreshes TooltipPoint and the pin button. Pinning raises Pinned, and CreateElement renders the
 * current view into a page element placed at the dialog's on-page position.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;

#endregion

namespace Zenlelio.WELVIREL.NGPS.Controls
{
	public partial class WpfTooltipDialog
	{
		#region Constructors

		/// <summary>
		/// InitializeComponent must run first because the ElementTooltip setter touches
		/// ShowMoreButton and ContentBorder. Null arguments throw before any state is set.
		/// </summary>
		public WpfTooltipDialog( ElementTooltip elementTooltip, TooltipShape tooltipShape )
		{
			InitializeComponent();

			TooltipShape     = tooltipShape ?? throw new ArgumentNullException( "tooltipShape" );
			ElementTooltip   = elementTooltip ?? throw new ArgumentNullException( "elementTooltip" );
			// Defaults the guide line to start at the shape's center rather than at the outline.
			TooltipPointDetermination = TooltipPointDetermination.ShapeCenter;

			AutomationProperties.SetAutomationId( this, "WpfTooltipDialog" );

			// Lets this WPF window receive keyboard input when it is shown modelessly from a
			// Windows Forms message loop.
			ElementHost.EnableModelessKeyboardInterop( this );

			// Caps the dialog at the height of the primary screen's work area.
			MaxHeight      = SystemParameters.WorkArea.Height;
			// Resizing or moving the dialog shifts its border anchor points, so the guide line and
			// the pin state are recomputed.
			SizeChanged   += ( a, b ) => OnDialogLocationChanged();
			LocationChanged += ( a, b ) => OnDialogLocationChanged();

			PinButton.ToolTip       = ResourceHelper.Get<WpfTooltipDialog>( "PinButton_Tooltip" );
			ShowMoreButton.ToolTip  = ResourceHelper.Get<WpfTooltipDialog>( "ShowMoreButton_Tooltip" );
			CloseButton.ToolTip     = ResourceHelper.Get<WpfTooltipDialog>( "CloseButton_Tooltip" );

			// Created once and reused; the PageViewerControl setter moves this group between
			// viewer overlays.
			_TooltipLineOverlay = new DrawingGroup();
		}

		#endregion

		#region Events

		public event EventHandler Pinned;

		#endregion

		#region Methods

		/// <summary>
		/// Only the SizeToContent mode must match; a reused dialog is then filled through
		/// Reinitialize. A null tooltip gives false.
		/// </summary>
		public bool IsReusableFor( ElementTooltip tooltip )
		{
			return ( tooltip != null ) && ( tooltip.SizeToContent == this.SizeToContent );
		}

		/// <summary>
		/// Assigning ElementTooltip rebuilds the window content through its setter.
		/// </summary>
		public void Reinitialize( ElementTooltip elementTooltip, TooltipShape tooltipShape )
		{
			TooltipShape   = tooltipShape ?? throw new ArgumentNullException( "tooltipShape" );
			ElementTooltip = elementTooltip ?? throw new ArgumentNullException( "elementTooltip" );
		}

		public void OnDialogLocationChanged()
		{
			// Without a viewer there is no overlay and no zoom, so nothing is drawn.
			if ( PageViewerControl == null )
				return;

			PinButton.IsEnabled = CanPin();
			// Opening the group replaces its previous drawing. Returning inside the using block
			// still closes the context, which leaves the overlay empty for a hidden dialog.
			using ( DrawingContext tooltipGuideLineDrawing = _TooltipLineOverlay.Open() )
			{
				//No line to draw if tooltip is not visible.
				if ( !this.IsVisible )
					return;

				// The thickness is divided by zoom, so at Zoom 2 the pen is half as thick as at
				// Zoom 1.
				var tooltipGuideLinePen       = new Pen( SystemColors.WindowFrameBrush,      0.5291666666666667 / this.PageViewerControl.Zoom );
				var tooltipGuideFillColorBrush = new SolidColorBrush( SystemColors.WindowFrameBrush.Color ) { Opacity = 0.2 };

				var tooltipShapeOutline = TooltipShape.GetOutline( PageViewerControl.Zoom );
				var tooltipShapeBounds = tooltipShapeOutline.Bounds;
				// Snaps the bounds edges, shifted by half the pen width, to device pixels. It is
				// popped right after the outline, so the guide line is not snapped.
				tooltipGuideLineDrawing.PushGuidelineSet( new GuidelineSet( new[]{ tooltipShapeBounds.Left   - tooltipGuideLinePen.Thickness / 2, tooltipShapeBounds.Right  - tooltipGuideLinePen.Thickness / 2},
				                                                            new[]{ tooltipShapeBounds.Top    - tooltipGuideLinePen.Thickness / 2, tooltipShapeBounds.Bottom - tooltipGuideLinePen.Thickness / 2} ) );
				tooltipGuideLineDrawing.DrawGeometry( tooltipGuideFillColorBrush, tooltipGuideLinePen, tooltipShapeOutline );
				tooltipGuideLineDrawing.Pop();

				// In outline mode the point is the outline point closest to TooltipAnchor.
				// TooltipAnchor itself is chosen as the border point nearest the previous
				// TooltipPoint, so the two settle on each other over successive calls.
				if ( TooltipPointDetermination == TooltipPointDetermination.ShapeCenter )
				{
					TooltipPoint = GetCenterOfShape();
				}
				else
				{
					var shapeOutlineAnchor = TooltipShape.GetClosestPointOnOutlinePath( new UnitPoint( TooltipAnchor, PageUnit.Mm ), PageViewerControl.Zoom );
					TooltipPoint = shapeOutlineAnchor.AsMm;
				}

				//draw line between shape and tooltip
				tooltipGuideLineDrawing.DrawLine( new Pen( SystemColors.WindowFrameBrush, 0.5291666666666667 / PageViewerControl.Zoom ), TooltipPoint, TooltipAnchor );
			}
		}

		private bool CanPin()
		{
			// Sizes and positions are NaN before the first layout, and pinning is refused until
			// they are real.
			if ( _PageViewerControl == null || this.ActualHeight.IsNaN() || this.ActualWidth.IsNaN() || _PageViewerControl.ActualWidth.IsNaN() || _PageViewerControl.ActualHeight.IsNaN() || Top.IsNaN() || Left.IsNaN() )
				return false;

			Point pvLocation = _PageViewerControl.PointToScreen( new Point( 0, 0 ) );
			if ( pvLocation.X.IsNaN() || pvLocation.Y.IsNaN() )
				return false;

			double pvRight      = pvLocation.X + _PageViewerControl.ActualWidth;
			double tooltipRight = Left + this.ActualWidth;
			double pvBottom     = pvLocation.Y + _PageViewerControl.ActualHeight;
			double tooltipBottom = Top + this.ActualHeight;

			// x,y coordinates increase rightwards and downwards.
			return pvLocation.Y < Top && pvBottom > tooltipBottom && pvLocation.X < Left && pvRight > tooltipRight;
		}

		/// <summary>
		/// Returns null without a tooltip. The dark gray border stays set on TooltipView
		/// afterwards.
		/// </summary>
		public Element.Element CreateElement()
		{
			if ( this.ElementTooltip == null )
				return null;

			TooltipView.BorderThickness = new Thickness( 0.7559055118110237 );
			TooltipView.BorderBrush = Brushes.DarkGray;

			var tooltipDrawing = new DrawingGroup();
			using ( var drawingContext = tooltipDrawing.Open() )
			{
				// Forces a fresh layout, so RenderSize matches the current content before it is
				// painted into the brush.
				TooltipView.InvalidateMeasure();
				TooltipView.InvalidateArrange();
				TooltipView.UpdateLayout();
				TooltipView.InvalidateVisual();

				var viewBrush = new VisualBrush( TooltipView ) { Stretch = Stretch.Uniform };
				// The rectangle equals the view's render size, so the uniform stretch leaves the
				// content unscaled.
				drawingContext.DrawRectangle( viewBrush, null, new Rect( TooltipView.RenderSize ) );
			}

			var tooltipElement = new TooltipImageElement
				                     {
					                     ImageSource = new DrawingImage( tooltipDrawing )
				                     };

			// Takes the border's screen rectangle, rotates it back by the report rotation around
			// its center, and then picks the corner that becomes the element's origin.
			Point tooltipScreenPosition = this.ContentBorder.PointToScreen( new Point() );
			var elementOnScreenGeom = new RectangleGeometry( new System.Windows.Rect( tooltipScreenPosition.X, tooltipScreenPosition.Y, this.ContentBorder.ActualWidth, this.ContentBorder.ActualHeight ) );
			var rotationCenter = new Point( elementOnScreenGeom.Bounds.X + elementOnScreenGeom.Bounds.Width / 2f, elementOnScreenGeom.Bounds.Y + elementOnScreenGeom.Bounds.Height / 2f );
			elementOnScreenGeom.Transform = new RotateTransform( -PageViewerControl.ReportRotationAngle,
			                                                     rotationCenter.X,
			                                                     rotationCenter.Y );

			// Normalizes the angle to 0–359. For example, -90 gives ((-90 % 360) + 360) % 360 =
			// 270, which selects BottomLeft. Only whole multiples of 90 match a case.
			switch (((int)PageViewerControl.ReportRotationAngle % 360 + 360) % 360)
			{
			case  0: tooltipScreenPosition = PageViewerControl.PointFromScreen( elementOnScreenGeom.Bounds.TopLeft ); break;
			case 90: tooltipScreenPosition = PageViewerControl.PointFromScreen( elementOnScreenGeom.Bounds.TopRight ); break;
			case 180: tooltipScreenPosition = PageViewerControl.PointFromScreen( elementOnScreenGeom.Bounds.BottomRight ); break;
			case 270: tooltipScreenPosition = PageViewerControl.PointFromScreen( elementOnScreenGeom.Bounds.BottomLeft ); break;
			default: break;
			}            
			
			tooltipElement.Transform.Location = PageViewerControl.ScreenToPage( tooltipScreenPosition );

			// Converts image size to inches. For example, width 192 at Zoom 2 with DpiX 96 gives
			// 192 / 2 / 96 = 1 inch.
			tooltipElement.Transform.Size = new UnitSize( tooltipElement.ImageSource.Width / PageViewerControl.Zoom / Globals.Globals.DpiX, tooltipElement.ImageSource.Height / PageViewerControl.Zoom / Globals.Globals.DpiY, PageUnit.Inch );
			// Counter-rotates the element so it appears upright relative to the rotated report.
			tooltipElement.Transform.RotationAngle -= PageViewerControl.ReportRotationAngle;

			return tooltipElement;
		}

		private Point GetClosestPointOnOutlinePath( Point relativePoint )
		{
			// Both the input and the result are in page millimeters at the viewer's current zoom.
			return this.TooltipShape.GetClosestPointOnOutlinePath( new UnitPoint( relativePoint, PageUnit.Mm ), this.PageViewerControl.Zoom ).AsMm;
		}

		private Point GetCenterOfShape()
		{
			// Uses the center of the outline's bounding box. For example, X 10, Y 20, W 40, H 10
			// gives (30, 25).
			Rect r = this.TooltipShape.GetOutline( this.PageViewerControl.Zoom ).Bounds;
			return new Point( r.X + r.Width / 2f, r.Y + r.Height / 2f );
		}

		private Point GetTooltipCenterOnPage()
		{
			// Goes from the border's local center to screen coordinates, then to viewer
			// coordinates, then to page millimeters.
			Point p = this.ContentBorder.PointToScreen( new Point( this.ContentBorder.ActualWidth / 2, this.ContentBorder.ActualHeight / 2 ) );
			return this.PageViewerControl.ScreenToPage( this.PageViewerControl.PointFromScreen( p ) ).AsMm;
		}

		private void ResizeGrip_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// Resizing starts only if capture succeeds, so drags that leave the grip still reach
			// MouseMove.
			if ( Mouse.Capture( sender as IInputElement ) )
			{
				this._IsResizing   = true;
				this._StartPosition = Mouse.GetPosition( this );
				e.Handled         = true;
			}
		}

		private void ResizeGrip_MouseMove( object sender, MouseEventArgs e )
		{
			// _IsSettingSize stops a nested MouseMove from applying the same delta again while
			// Width and Height are being assigned.
			if ( this._IsResizing && !this._IsSettingSize )
			{
				this._IsSettingSize = true;
				Point current = e.GetPosition( this );

				// Adds only the movement since the last event. For example, width 300 with the
				// mouse moving from x 100 to x 110 gives 310; the start point is then reset to the
				// current point.
				Width  = this.ActualWidth  + current.X - this._StartPosition.X;
				Height = this.ActualHeight + current.Y - this._StartPosition.Y;

				this._StartPosition = current;
				e.Handled           = true;
				this._IsSettingSize = false;
			}
		}

		private void ResizeGrip_PreviewMouseUp( object sender, MouseButtonEventArgs e )
		{
			if ( this._IsResizing )
			{
				this._IsResizing = false;
				// Releases the capture taken in PreviewMouseLeftButtonDown.
				Mouse.Capture( null );
				e.Handled = true;
			}
		}

		#endregion

		#region Methods

		private void UpdateContent()
		{
			// Clears the old view first, so the border stays empty when there is no tooltip.
			TooltipViewModel = null;
			TooltipView       = null;

			if ( ElementTooltip == null )
				return;

			// A fixed-size tooltip gets a resizable window of the stored size. The view's own size
			// and minimums are cleared, so the window alone governs them.
			if ( ElementTooltip.SizeToContent != SizeToContent.WidthAndHeight )
			{
				ResizeMode      = ResizeMode.CanResize;
				TooltipViewModel = ElementTooltip.TooltipViewModel;
				TooltipView       = new TooltipView { DataContext = TooltipViewModel };
				SizeToContent   = ElementTooltip.SizeToContent;
				Width           = this.ElementTooltip.Width;
				Height          = this.ElementTooltip.Height;

				TooltipView.ClearValue( FrameworkElement.WidthProperty );
				TooltipView.ClearValue( FrameworkElement.HeightProperty );

				// The minimums are read before they are cleared. For example, a view MinWidth of
				// 200 with 1-pixel borders gives a window MinWidth of 202.
				MinWidth  = TooltipView.MinWidth  + BorderThickness.Left + BorderThickness.Right;
				MinHeight = TooltipView.MinHeight + BorderThickness.Top + BorderThickness.Bottom + 23; // 23 = Titlebar Height

				TooltipView.ClearValue( FrameworkElement.MinWidthProperty );
				TooltipView.ClearValue( FrameworkElement.MinHeightProperty );
			}
			else
			{
				// Explicit Width and Height would override SizeToContent, so they are removed for
				// auto-sized tooltips.
				ClearValue( FrameworkElement.WidthProperty );
				ClearValue( FrameworkElement.HeightProperty );
				ResizeMode       = ResizeMode.NoResize;
				SizeToContent    = SizeToContent.WidthAndHeight;
				TooltipViewModel = ElementTooltip.TooltipViewModel;
				TooltipView       = new TooltipView { DataContext = TooltipViewModel };
			}

			//trigger first render
			this.InvalidateVisual();
		}

		private void ShowMoreButton_Click( object sender, RoutedEventArgs e )
		{
			// Toggles the filter editor; with no view model this does nothing.
			this.TooltipViewModel?.EnableFilterEditorMode( !this.TooltipViewModel.IsEditModeEnabled );
		}

		private void PinButton_Click( object sender, RoutedEventArgs e )
		{
			// Leaves editor mode before PrepareForPinning and before the Pinned handlers run.
			ElementTooltip.TooltipViewModel.EnableFilterEditorMode( false );
			ElementTooltip.TooltipViewModel.PrepareForPinning();

			Pinned?.Invoke( this, EventArgs.Empty );
			// Removes the guide line; the next OnDialogLocationChanged draws it again.
			ClearToolTipLineOverlay();
		}

		private void CloseButton_Click( object sender, RoutedEventArgs e )
		{
			// Goes through this class's Visibility setter, which also informs the view model and
			// returns focus to the viewer.
			Visibility = Visibility.Hidden;
			ClearToolTipLineOverlay();
		}

		private void ClearToolTipLineOverlay()
		{
			_TooltipLineOverlay.Children.Clear();
		}

		private void MoveWindow( object sender, MouseButtonEventArgs e )
		{
			// DragMove throws InvalidOperationException unless the left mouse button is down.
			DragMove();
		}

		private void PageViewer_ScrollChanged( object sender, ScrollChangedEventArgs e )
		{
			// Scrolling, zooming or moving the viewer window shifts the shape relative to the
			// dialog, so the line is redrawn.
			OnDialogLocationChanged();
		}

		private void PageViewer_ZoomChanged( object sender, EventArgs e )
		{
			OnDialogLocationChanged();
		}

		private void PageViewer_LocationChanged( object sender, EventArgs e )
		{
			OnDialogLocationChanged();
		}

		protected override void OnContentRendered( EventArgs e )
		{
			base.OnContentRendered( e );

			// Focuses the editable text box once the content first appears.
			FocusTextBox();
		}

		protected override void OnRender( DrawingContext drawingContext )
		{
			base.OnRender( drawingContext );

			// Runs on every render, so focus moves back to the text box after each redraw.
			FocusTextBox();
		}

		protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
		{
			base.OnPropertyChanged( e );

			// Each time the dialog becomes visible, the next activation pulls it back onto a
			// screen.
			if ( String.Equals( e.Property.Name, IsVisibleProperty.Name ) )
			{
				if ( (bool)e.NewValue )
					_EnsureWindowVisibility = true;
			}
		}

		protected override void OnActivated( EventArgs e )
		{
			base.OnActivated( e );

			// Clamps only once per show, so a later user drag off screen is not undone on every
			// activation.
			if ( _EnsureWindowVisibility == false )
				return;

			MoveWindowIntoScreen();
			_EnsureWindowVisibility = false;
		}

		private void MoveWindowIntoScreen()
		{
			// Converts Left and Top from device-independent units to pixels, because
			// Screen.FromPoint works in pixels.
			var dipOriginPoint = new System.Drawing.Point( (int) Math.Round( Left * Globals.Globals.DipXToPixel, MidpointRounding.AwayFromZero ), (int) Math.Round( Top * Globals.Globals.DipYToPixel, MidpointRounding.AwayFromZero ) );
			var windowHandle = ParentWindowHelper.FindWindowHandle( this._PageViewerControl );
			// Returns without moving when the viewer has no window handle.
			Screen screen = windowHandle == null ? null : Screen.FromPoint( dipOriginPoint );
			if ( screen == null )
				return;

			Rectangle screenBounds = screen.Bounds;
			var screenSize = new Rect( Globals.Globals.PixelToDip( new Point( screenBounds.Left, screenBounds.Top ) ),
			                           Globals.Globals.PixelToDip( new Point( screenBounds.Right, screenBounds.Bottom ) ) );

			var size = new Rect( Left,
			                     Top,
			                     this.ActualWidth,
			                     this.ActualHeight );

			// The right edge is clamped before the left, so a dialog wider than the screen keeps
			// its left edge visible. For example, with a screen right of 1920, left 1800 and width
			// 300, the dialog moves by -180 to left 1620.
			if ( size.Right > screenSize.Right )
				size.Offset( -size.Right + screenSize.Right, 0 );

			if ( size.Left < screenSize.Left )
				size.Offset( screenSize.Left - size.Left, 0 );

			// Same for vertical: bottom first, then top, so the title bar stays on screen.
			if ( size.Bottom > screenSize.Bottom )
				size.Offset( 0, -size.Bottom + screenSize.Bottom );

			if ( size.Top < screenSize.Top )
				size.Offset( 0, screenSize.Top - size.Top );

			Left = size.Left;
			Top  = size.Top;
		}

		private void FocusTextBox()
		{
			// Picks the first editable TextBox in the visual tree; read-only boxes are skipped.
			var textBox = this.FindMatchInVisualTree( c => ( c as TextBox )?.IsReadOnly == false ) as TextBox;
			if ( textBox == null )
				return;

			if ( textBox.IsLoaded )
				textBox.Focus();
			else
				textBox.Loaded += this.OnInputLoaded;
		}

		private void OnInputLoaded( object sender, RoutedEventArgs e )
		{
			( (TextBox) sender ).Loaded -= this.OnInputLoaded;
			( (UIElement) sender ).Focus();
		}

		private IEnumerable<Point> GetAnchorPoints()
		{
			// Eight candidate anchors in ContentBorder coordinates: the corners and edge
			// midpoints, clockwise from the top-left.
			return new[]
				       {
					       new Point( 0, 0 ),
					       new Point( ContentBorder.ActualWidth / 2, 0 ),
					       new Point( ContentBorder.ActualWidth, 0 ),
					       new Point( ContentBorder.ActualWidth, ContentBorder.ActualHeight / 2f ),
					       new Point( ContentBorder.ActualWidth, ContentBorder.ActualHeight ),
					       new Point( ContentBorder.ActualWidth / 2, ContentBorder.ActualHeight ),
					       new Point( 0, ContentBorder.ActualHeight ),
					       new Point( 0, ContentBorder.ActualHeight / 2 ),
				       };
		}

		#endregion

		#region Properties

		public TooltipViewModel TooltipViewModel
		{
			get => (TooltipViewModel) this.GetValue( TooltipViewModelProperty );
			set => this.SetValue( TooltipViewModelProperty, value );
		}

		public Visibility Visibility
		{
			// The backing field starts Collapsed, so a first assignment of Collapsed changes
			// nothing.
			get => this._Visibility;
			set
			{
				if ( value == this._Visibility )
					return;

				this._Visibility = value;
				base.Visibility  = value;

				// Keeps the view model's visibility state in step with the window.
				ElementTooltip?.TooltipViewModel.UpdateVisibilityState( this._Visibility == Visibility.Visible );

				// When hiding, keyboard focus returns to the element focused in the viewer's
				// scope, or else to the viewer itself.
				if ( this._Visibility != Visibility.Visible && this.PageViewerControl != null )
				{
					var scope = FocusManager.GetFocusScope( this.PageViewerControl );
					//scope sometimes appears to be null
					if ( scope != null )
					{
						IInputElement activeElement = FocusManager.GetFocusedElement( scope );
						if ( activeElement != null )
							activeElement.Focus();
						else
							PageViewerControl.Focus();
					}
				}
			}
		}

		public ElementTooltip ElementTooltip
		{
			get => _ElementTooltip;
			private set
			{
				_ElementTooltip = value;
				if ( _ElementTooltip != null )
				{
					// A newly assigned tooltip starts as not visible; the Visibility setter
					// reports visibility later.
					_ElementTooltip.TooltipViewModel.UpdateVisibilityState(false);
					ShowMoreButton.Visibility = _ElementTooltip.TooltipViewModel.IsFilterEditorModeAllowed
						                            ? Visibility.Visible
						                            : Visibility.Collapsed;
				}
				// Runs for null as well, which empties the content.
				UpdateContent();
			}
		}

		public WpfPageViewer PageViewerControl
		{
			get => this._PageViewerControl;
			set
			{
				// Detaches from the previous viewer first, so reassigning the same viewer does not
				// subscribe twice or add the overlay twice.
				if ( this._PageViewerControl != null )
				{
					this._PageViewerControl.ZoomChanged              -= this.PageViewer_ZoomChanged;
					this._PageViewerControl.ScrollViewer.ScrollChanged -= this.PageViewer_ScrollChanged;
					this._PageViewerControl.WindowLocationChanged    -= this.PageViewer_LocationChanged;
					( this._PageViewerControl.Overlay as DrawingGroup )?.Children.Remove( _TooltipLineOverlay );
				}

				this._PageViewerControl = value;
				if ( this._PageViewerControl != null )
				{
					( this._PageViewerControl.Overlay as DrawingGroup )?.Children.Add( _TooltipLineOverlay );

					this._PageViewerControl.ZoomChanged              += this.PageViewer_ZoomChanged;
					this._PageViewerControl.ScrollViewer.ScrollChanged += this.PageViewer_ScrollChanged;
					this._PageViewerControl.WindowLocationChanged    += this.PageViewer_LocationChanged;
				}
			}
		}

		public Point TooltipPoint
		{
			get
			{
				// Computed lazily and cached; after that it changes only when
				// OnDialogLocationChanged assigns a new value.
				if( _TooltipPoint.HasValue )
					return _TooltipPoint.Value;
				if( TooltipPointDetermination == TooltipPointDetermination.ShapeCenter )
					_TooltipPoint = GetCenterOfShape();
				else
				{
					// In outline mode the first value is the outline point closest to the dialog's
					// center.
					var tooltipCenter = GetTooltipCenterOnPage();
					_TooltipPoint = GetClosestPointOnOutlinePath( tooltipCenter );
				}
				return _TooltipPoint.Value;
			}
			private set { _TooltipPoint = value; }
		}

		public TooltipPointDetermination TooltipPointDetermination { get; set; }
		public TooltipShape TooltipShape { get; private set; }

		public Point TooltipAnchor
		{
			get
			{
				// Maps all eight border points to page millimeters and keeps the one nearest
				// TooltipPoint. OrderBy is stable, so on a tie the earlier point in
				// GetAnchorPoints wins.
				var screenAnchor = GetAnchorPoints().Select( l => this.ContentBorder.PointToScreen( l ) )
				                                    .Select( l => new
				                                                 {
					                                                 Location = l,
					                                                 Distance = (this.PageViewerControl.ScreenToPage( this.PageViewerControl.PointFromScreen( l ) ).AsMm - this.TooltipPoint).Length
				                                                 } ).OrderBy( l => l.Distance ).First().Location;

				return this.PageViewerControl.ScreenToPage( this.PageViewerControl.PointFromScreen( screenAnchor ) ).AsMm;
			}
		}

		public TooltipView TooltipView
		{
			// The view is stored only as the border's child; assigning null empties the border.
			get => this.ContentBorder.Child as TooltipView;
			set { this.ContentBorder.Child = value; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Registered as a dependency property so XAML can bind to the view model.
		/// </summary>
		public static readonly DependencyProperty TooltipViewModelProperty =
			DependencyProperty.Register( nameof(TooltipViewModel), typeof(TooltipViewModel), typeof(WpfTooltipDialog), new PropertyMetadata( null ) );

		private readonly DrawingGroup _TooltipLineOverlay;
		private ElementTooltip _ElementTooltip;
		private WpfPageViewer _PageViewerControl;

		/// <summary>
		/// Tracks visibility as set through this class, separate from the base property.
		/// </summary>
		private Visibility _Visibility = Visibility.Collapsed;
		/// <summary>
		/// Set when the window becomes visible and cleared after MoveWindowIntoScreen runs in
		/// OnActivated.
		/// </summary>
		private bool _EnsureWindowVisibility;

		/// <summary>
		/// Null until first computed by the TooltipPoint getter.
		/// </summary>
		private Point? _TooltipPoint;
		/// <summary>
		/// Last mouse position during a grip drag, in window coordinates.
		/// </summary>
		private Point _StartPosition;
		private bool _IsResizing;
		private bool _IsSettingSize;

		#endregion
	}
}
