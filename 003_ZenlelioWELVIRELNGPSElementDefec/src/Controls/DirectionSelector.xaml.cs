/*
 * Draws three faces of a cube in isometric projection, each with its axis letter cut out, and lets
 * the user pick one axis by clicking on its face. Mouse moves store the face under the pointer in
 * _HighlightedDirection, and a mouse press writes the chosen face to the Direction dependency
 * property. Each of these changes calls InvalidateVisual, so OnRender rebuilds all three face
 * geometries through ToPoint and colours them with GetBrushForDirection. When the control is
 * disabled, the mouse handlers return early and the selected face is drawn in HighlightForeground
 * instead of blue.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.PiWeb.UI.Colors;
using Zenlelio.WELVIREL.PiWeb.Volume;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.Controls
{
	/// <summary>
	/// Interaction logic for DirectionSelector.xaml
	/// </summary>
	[SuppressMessage( "StyleCop.CSharp.DocumentationRules", "SA1649:File name must match first type name", Justification = "ViewModel" )]
	public partial class DirectionSelector : UserControl
	{
		/// <summary>
		/// Defaults to Z, and AffectsRender makes any change to it, including one made through a
		/// binding, schedule a new render.
		/// </summary>
		public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register( "Direction", typeof(Direction), typeof(DirectionSelector), new FrameworkPropertyMetadata( Direction.Z, FrameworkPropertyMetadataOptions.AffectsRender ) );
		public static readonly DependencyProperty HighlightForegroundProperty = DependencyProperty.Register( "HighlightForeground", typeof(Brush), typeof(DirectionSelector), new PropertyMetadata( Brushes.White ) );

		private static readonly double Sqrt3 = Math.Sqrt( 3 );

		/// <summary>
		/// The face under the mouse pointer, or null when the pointer has left the control.
		/// </summary>
		private Direction? _HighlightedDirection;

		public DirectionSelector()
		{
			InitializeComponent();
		}

		public Direction Direction
		{
			get { return (Direction)GetValue( DirectionProperty ); }
			set { SetValue( DirectionProperty, value ); }
		}

		public Brush HighlightForeground
		{
			get { return (Brush)GetValue( HighlightForegroundProperty ); }
			set { SetValue( HighlightForegroundProperty, value ); }
		}

		/// <summary>
		/// Splits the control at its centre into three regions, using two 45-degree lines. Points
		/// above the centre by more than their horizontal offset are Z, and the rest are Y on the
		/// right and X on the left. For a 100x100 control, (60,20) gives distanceX 10 and rise 30,
		/// so Z. The point (80,60) gives distanceX 30 and rise -10, so Y.
		/// </summary>
		private Direction DirectionFromPosition( Point position )
		{
			var distanceX = position.X - 0.5 * ActualWidth;

			if ( 0.5 * ActualHeight - position.Y > Math.Abs( distanceX ) )
				return Direction.Z;

			if ( distanceX > 0 )
				return Direction.Y;

			return Direction.X;
		}

		protected override void OnPreviewMouseDown( MouseButtonEventArgs e )
		{
			base.OnMouseDown( e );

			if ( !IsEnabled )
				return;

			Direction = DirectionFromPosition( e.GetPosition( this ) );
			InvalidateVisual();
		}

		protected override void OnMouseUp( MouseButtonEventArgs e )
		{
			base.OnMouseUp( e );

			if ( !IsEnabled )
				return;

			// Marks the release as handled so the click does not bubble on to parent elements.
			e.Handled = true;
		}

		protected override void OnMouseLeave( MouseEventArgs e )
		{
			base.OnMouseLeave( e );

			if ( !IsEnabled )
				return;

			_HighlightedDirection = null;
			InvalidateVisual();
		}

		protected override void OnIsMouseDirectlyOverChanged( DependencyPropertyChangedEventArgs e )
		{
			base.OnIsMouseDirectlyOverChanged( e );

			if ( !IsEnabled )
				return;

			if ( !IsMouseOver )
				_HighlightedDirection = null;

			InvalidateVisual();
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			base.OnMouseMove( e );

			if ( !IsEnabled )
				return;

			if ( !IsMouseOver )
				_HighlightedDirection = null;

			// Recomputed on every move, so the highlight follows the pointer from face to face.
			var position = e.GetPosition( this );
			_HighlightedDirection = DirectionFromPosition( position );

			InvalidateVisual();
		}

		/// <summary>
		/// Isometric projection with the origin at the control's centre: X points down-left, Y
		/// down-right and Z up. For example, (1,0,0) maps to centreX - 0.866*scale and centreY +
		/// 0.5*scale.
		/// </summary>
		private Point ToPoint( Point3D p, double scale )
		{
			var x = 0.5 * ActualWidth + 0.5 * ( p.Y - p.X ) * Sqrt3 * scale;
			var y = 0.5 * ActualHeight - ( -0.5 * ( p.X + p.Y ) + p.Z ) * scale;

			return new Point( x, y );
		}

		private Geometry GetXPlane( double scale )
		{
			// Each face sits at 1.05 instead of 1 on its own axis, so a small gap separates
			// neighbouring faces.
			var p1 = ToPoint( new Point3D( 1.05, 0, 0 ), scale );
			var p2 = ToPoint( new Point3D( 1.05, 0, 1 ), scale );
			var p3 = ToPoint( new Point3D( 1.05, 1, 1 ), scale );
			var p4 = ToPoint( new Point3D( 1.05, 1, 0 ), scale );

			var streamGeometry = new StreamGeometry();
			using ( var context = streamGeometry.Open() )
			{
				context.BeginFigure( p1, true, true );
				context.PolyLineTo( new[] { p2, p3, p4 }, false, false );
			}

			var textGeometry = CreateText( ToPoint( new Point3D( 1.05, 0.5, 0.5 ), scale ), Direction.X );

			// Exclude cuts the letter shape out of the face, so the background shows through the
			// label.
			return new CombinedGeometry( GeometryCombineMode.Exclude, streamGeometry, textGeometry );
		}

		private Geometry GetYPlane( double scale )
		{
			var p1 = ToPoint( new Point3D( 0, 1.05, 0 ), scale );
			var p2 = ToPoint( new Point3D( 0, 1.05, 1 ), scale );
			var p3 = ToPoint( new Point3D( 1, 1.05, 1 ), scale );
			var p4 = ToPoint( new Point3D( 1, 1.05, 0 ), scale );

			var streamGeometry = new StreamGeometry();
			using ( var context = streamGeometry.Open() )
			{
				context.BeginFigure( p1, true, true );
				context.PolyLineTo( new[] { p2, p3, p4 }, false, false );
			}

			var textGeometry = CreateText( ToPoint( new Point3D( 0.5, 1.05, 0.5 ), scale ), Direction.Y );

			return new CombinedGeometry( GeometryCombineMode.Exclude, streamGeometry, textGeometry );
		}

		private Geometry GetZPlane( double scale )
		{
			var p1 = ToPoint( new Point3D( 0, 0, 1.05 ), scale );
			var p2 = ToPoint( new Point3D( 0, 1, 1.05 ), scale );
			var p3 = ToPoint( new Point3D( 1, 1, 1.05 ), scale );
			var p4 = ToPoint( new Point3D( 1, 0, 1.05 ), scale );

			var streamGeometry = new StreamGeometry();
			using ( var context = streamGeometry.Open() )
			{
				context.BeginFigure( p1, true, true );
				context.PolyLineTo( new[] { p2, p3, p4 }, false, false );
			}

			var textGeometry = CreateText( ToPoint( new Point3D( 0.5, 0.5, 1.05 ), scale ), Direction.Z );

			return new CombinedGeometry( GeometryCombineMode.Exclude, streamGeometry, textGeometry );
		}

		private Geometry CreateText( Point point, Direction direction )
		{
			var text = direction.ToString();

			var typeface = new Typeface( new FontFamily( "Segoe UI" ), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal );
			var formattedText = new FormattedText( text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 12, Foreground, 1 )
			                    {
				                    TextAlignment = TextAlignment.Center
			                    };

			// The text is built with a centred alignment around point.X, and shifting it up by
			// half its height centres it vertically on the face centre.
			var pY = point.Y - 0.5 * formattedText.Height;
			var geometry = formattedText.BuildGeometry( new Point( point.X, pY ) );

			// Skews the X and Y letters by +30 and -30 degrees about their centre so they follow
			// the slanted side faces. The Z letter stays upright.
			if ( direction == Direction.X )
				geometry.Transform = new SkewTransform( 0, 30, point.X, point.Y );
			else if ( direction == Direction.Y )
				geometry.Transform = new SkewTransform( 0, -30, point.X, point.Y );

			return geometry;
		}

		protected override void OnRender( DrawingContext drawingContext )
		{
			base.OnRender( drawingContext );
			// Painting the full area, with a Transparent brush when no background is set, lets the
			// gaps between faces receive mouse hits as well.
			drawingContext.DrawRectangle( Background ?? Brushes.Transparent, null, new Rect( 0, 0, ActualWidth, ActualHeight ) );

			// Based on width only. For a 100px wide control the scale is 40, so a face corner at
			// 1.05 reaches about 36px sideways from the centre.
			var scale = 0.4 * ActualWidth;
			var geometryX = GetXPlane( scale );
			var geometryY = GetYPlane( scale );
			var geometryZ = GetZPlane( scale );

			drawingContext.DrawGeometry( GetBrushForDirection( Direction.X ), null, geometryX );
			drawingContext.DrawGeometry( GetBrushForDirection( Direction.Y ), null, geometryY );
			drawingContext.DrawGeometry( GetBrushForDirection( Direction.Z ), null, geometryZ );
		}

		private Brush GetBrushForDirection( Direction direction )
		{
			// Blue marks the selection only while enabled. When disabled, the selected face falls
			// through to HighlightForeground, the same brush used for a hovered face.
			if ( IsEnabled && Direction == direction )
			{
				return CommonColors.IconsBlueBrush;
			}

			if ( _HighlightedDirection == direction || Direction == direction )
			{
				return HighlightForeground;
			}

			return Foreground;
		}
	}
}
