/*
 * Draws one FormplotAxis into a WPF DrawingContext: the axis line, tick marks, text labels, a unit
 * label and helper lines. Each tick, label and helper line starts at the axis's fixated origin and
 * moves along a unit direction vector, x for horizontal axes and y otherwise, by the label's paper
 * distance. Any position outside AxisBounds is skipped. When RotateLabels is set, each tick and
 * label is drawn inside a -90 degree rotation about its own anchor, pushed before the drawing and
 * popped after it. Label text is rendered once per text and font into frozen drawings held in a
 * static LRU cache.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Axis {
  public class AxisRenderer {
    /// <summary>
    /// Static, so every AxisRenderer shares it and a label text drawn on many axes is formatted
    /// only once.
    /// </summary>
    private static readonly LruCache<TextCacheKey, Drawing> CachedTexts = new LruCache<TextCacheKey, Drawing>( 700, 1000 );

    /// <summary>
    /// The hash uses only the text, so keys with the same text and different fonts share a bucket
    /// and Equals tells them apart.
    /// </summary>
    private class TextCacheKey {
      private readonly FontStyle _Font;
      private readonly string _Text;

      private TextCacheKey( string text, FontStyle font ) {
        _Text = text;
        _Font = font;
      }

      public static TextCacheKey Create( string text, FontStyle font ) {
        return new TextCacheKey( text, font );
      }

      public override int GetHashCode() {
        return _Text.GetHashCode();
      }

      public override bool Equals( object obj ) {
        // Fonts match by reference only, so two distinct FontStyle instances with equal settings
        // still produce separate cache entries.
        return obj is TextCacheKey key && key._Text == _Text && ReferenceEquals( key._Font, _Font );
      }
    }

    public AxisRenderer( FormplotAxis axis ) {
      // A null axis throws here, so every later member can use Axis without a null check.
      Axis = axis ?? throw new ArgumentNullException( nameof( axis ) );
    }

    private FormplotAxis Axis { get; }

    /// <summary>
    /// Parts are painted in this order, so helper lines come last and lie on top of the axis, ticks
    /// and text.
    /// </summary>
    public void Draw( DrawingContext dc, Pen axisPen, Pen tickPen, Pen helperLinePen, FontStyle labelFont ) {
      DrawAxis( dc, axisPen );
      DrawTicks( dc, tickPen );
      DrawLabels( dc, labelFont );
      DrawUnitLabel( dc, labelFont );
      DrawHelperLines( dc, helperLinePen );
    }

    public void DrawAxis( DrawingContext dc, Pen axisPen ) {
      var origin = Axis.GetFixatedOrigin();

      // A horizontal axis spans the full bounds width at the origin's Y, and a vertical axis spans
      // the full height at the origin's X.
      if ( Axis.IsHorizontal() )
        dc.DrawLine( axisPen, new Point( Axis.AxisBounds.Left, origin.Y ), new Point( Axis.AxisBounds.Right, origin.Y ) );
      else
        dc.DrawLine( axisPen, new Point( origin.X, Axis.AxisBounds.Top ), new Point( origin.X, Axis.AxisBounds.Bottom ) );
    }

    public void DrawTicks( DrawingContext dc, Pen tickPen ) {
      var origin = Axis.GetFixatedOrigin();
      var directionVector = Axis.IsHorizontal() ? new Vector( 1, 0 ) : new Vector( 0, 1 );

      foreach ( var axisLabel in Axis.GetLabels() ) {
        Vector tickVector;

        // Ticks are 1.5 long. Horizontal or rotated axes point down unless the axis is placed on
        // top and not rotated. Under the -90 degree rotation, (0, 1.5) becomes (1.5, 0) and points
        // right. Unrotated vertical axes point left only for Left placement.
        if ( Axis.IsHorizontal() || Axis.RotateLabels ) {
          tickVector = Axis.Placement == AxisPlacement.Top && !Axis.RotateLabels ? new Vector( 0, -1.5 ) : new Vector( 0, 1.5 );
        }
        else {
          tickVector = Axis.Placement == AxisPlacement.Left ? new Vector( -1.5, 0 ) : new Vector( 1.5, 0 );
        }

        // Example: with the origin at (10, 50) on a horizontal axis, a distance of 20 puts the
        // tick at (30, 50).
        var tickLocation = origin + axisLabel.PaperOriginDistance * directionVector;

        // Labels whose position falls outside the bounds draw no tick. An empty bounds rectangle
        // suppresses every tick.
        if ( !BoundsContain( tickLocation ) )
          continue;

        if ( Axis.RotateLabels )
          dc.PushTransform( new RotateTransform( -90, tickLocation.X, tickLocation.Y ) );

        dc.DrawLine( tickPen, tickLocation, tickLocation + tickVector );

        if ( Axis.RotateLabels )
          dc.Pop();
      }
    }

    /// <summary>
    /// Each in-bounds label gets one line across the whole bounds, perpendicular to the axis,
    /// through its tick position.
    /// </summary>
    public void DrawHelperLines( DrawingContext dc, Pen helperLinePen ) {
      var origin = Axis.GetFixatedOrigin();
      var directionVector = Axis.IsHorizontal() ? new Vector( 1, 0 ) : new Vector( 0, 1 );

      foreach ( var axisLabel in Axis.GetLabels() ) {
        var tickLocation = origin + axisLabel.PaperOriginDistance * directionVector;

        if ( !BoundsContain( tickLocation ) )
          continue;

        Point start, end;
        if ( Axis.IsHorizontal() ) {
          start = new Point( tickLocation.X, Axis.AxisBounds.Top );
          end = new Point( tickLocation.X, Axis.AxisBounds.Bottom );
        }
        else {
          start = new Point( Axis.AxisBounds.Left, tickLocation.Y );
          end = new Point( Axis.AxisBounds.Right, tickLocation.Y );
        }

        dc.DrawLine( helperLinePen, start, end );
      }
    }

    public void DrawLabels( DrawingContext dc, FontStyle labelFont ) {
      var origin = Axis.GetFixatedOrigin();
      var directionVector = Axis.IsHorizontal() ? new Vector( 1, 0 ) : new Vector( 0, 1 );

      foreach ( var axisLabel in Axis.GetLabels() ) {
        // Blank texts get no cache entry and no text, although DrawTicks and DrawHelperLines still
        // draw their tick and line.
        if ( string.IsNullOrWhiteSpace( axisLabel.LabelText ) )
          continue;

        var key = TextCacheKey.Create( axisLabel.LabelText, labelFont );

        Drawing textDrawing = null;
        // On a miss, the text is drawn at (0, 0) in a DrawingGroup. The group is then frozen so it
        // can no longer change while it is shared from the cache.
        if ( !CachedTexts.TryGetValue( key, out textDrawing ) ) {
          var drawingGroup = new DrawingGroup();
          using ( var dt = drawingGroup.Open() ) {
            var formattedText = labelFont.CreateFormattedText( axisLabel.LabelText, Size.Empty );
            dt.DrawText( formattedText, new Point() );
          }

          drawingGroup.Freeze();

          textDrawing = drawingGroup;
          CachedTexts.Add( key, textDrawing );
        }

        Vector labelVector;
        // The gap is 2.5. Unrotated vertical axes center the text vertically on the tick, to its
        // left for Left placement and otherwise to its right. Example: a 20 by 10 text on a Left
        // axis gets (-22.5, -5). Other axes center it horizontally, above the tick for unrotated
        // Top placement and below it otherwise.
        if ( !Axis.IsHorizontal() && !Axis.RotateLabels ) {
          var offset = -textDrawing.Bounds.Height / 2;
          labelVector = Axis.Placement == AxisPlacement.Left ? new Vector( -2.5 - textDrawing.Bounds.Width, offset ) : new Vector( 2.5, offset );
        }
        else {
          labelVector = Axis.Placement == AxisPlacement.Top && !Axis.RotateLabels ?
            new Vector( -textDrawing.Bounds.Width / 2, -2.5 - textDrawing.Bounds.Height ) :
            new Vector( -textDrawing.Bounds.Width / 2, 2.5 );
        }

        var tickLocation = origin + axisLabel.PaperOriginDistance * directionVector;

        // This check runs after the cache lookup, so labels outside the bounds still add their
        // text to the cache.
        if ( !BoundsContain( tickLocation ) )
          continue;

        if ( Axis.RotateLabels )
          dc.PushTransform( new RotateTransform( -90, tickLocation.X, tickLocation.Y ) );

        var labelLocation = tickLocation + labelVector;
        // The cached drawing has its text at (0, 0), so a translation moves it to the label
        // position instead.
        dc.PushTransform( new TranslateTransform( labelLocation.X, labelLocation.Y ) );
        dc.DrawDrawing( textDrawing );
        dc.Pop();

        if ( Axis.RotateLabels )
          dc.Pop();
      }
    }

    /// <summary>
    /// Nothing is drawn when UnitLabel is null or its text is blank.
    /// </summary>
    public void DrawUnitLabel( DrawingContext dc, FontStyle labelFont ) {
      if ( string.IsNullOrWhiteSpace( Axis.UnitLabel?.LabelText ) )
        return;

      // Draw at beginning or end of axis
      var origin = Axis.GetFixatedOrigin();
      // The anchor moves to the end of the axis. PositiveEnd is Right on a horizontal axis and Top
      // on a vertical one, and any other position uses Left or Bottom.
      if ( Axis.IsHorizontal() )
        origin.X = Axis.UnitLabel.Position == AxisUnitLabelPosition.PositiveEnd ? Axis.AxisBounds.Right : Axis.AxisBounds.Left;
      else
        origin.Y = Axis.UnitLabel.Position == AxisUnitLabelPosition.PositiveEnd ? Axis.AxisBounds.Top : Axis.AxisBounds.Bottom;

      // Unit label text is formatted on every call and is not cached.
      var formattedText = labelFont.CreateFormattedText( Axis.UnitLabel.LabelText, Size.Empty );

      Vector labelVector;
      if ( Axis.IsHorizontal() || Axis.RotateLabels ) {
        // Example with a gap of 3 and a 30 by 12 text: PositiveEnd gives (3, -6), just past the
        // end and centered vertically, and any other position gives (-33, -6).
        var horizontalOffset = Axis.UnitLabel.Position == AxisUnitLabelPosition.PositiveEnd ? 3 : -3 - formattedText.Width;
        var verticalCenteringOffset = -formattedText.Height / 2;
        labelVector = new Vector( horizontalOffset, verticalCenteringOffset );
      }
      else {
        // On an unrotated vertical axis, PositiveEnd places a 30 by 12 text at (-15, -15), above
        // the top end, and other positions place it at (-15, 3), below the bottom.
        var verticalOffset = Axis.UnitLabel.Position == AxisUnitLabelPosition.PositiveEnd ? -3 - formattedText.Height : 3;
        var horizontalCenteringOffset = -formattedText.Width / 2;
        labelVector = new Vector( horizontalCenteringOffset, verticalOffset );
      }

      if ( Axis.RotateLabels )
        dc.PushTransform( new RotateTransform( -90, origin.X, origin.Y ) );

      dc.DrawText( formattedText, origin + labelVector );

      if ( Axis.RotateLabels )
        dc.Pop();
    }

    /// <summary>
    /// An empty bounds rectangle contains no point. Otherwise all four edges count as inside, with
    /// the axis's Epsilon passed to each comparison.
    /// </summary>
    private bool BoundsContain( Point point ) {
      if ( Axis.AxisBounds.IsEmpty )
        return false;

      return point.X.IsGreaterThanOrEqualTo( Axis.AxisBounds.X, Axis.Epsilon ) &&
             point.X.IsLessThanOrEqualTo( Axis.AxisBounds.X + Axis.AxisBounds.Width, Axis.Epsilon ) &&
             point.Y.IsGreaterThanOrEqualTo( Axis.AxisBounds.Y, Axis.Epsilon ) &&
             point.Y.IsLessThanOrEqualTo( Axis.AxisBounds.Y + Axis.AxisBounds.Height, Axis.Epsilon );
    }
  }
}
