/*
 * Shows a validation error for an element as a rounded message box drawn above its top-left
 * corner, plus a red glow effect on the element itself, driven by the attached ValidationError
 * string property. Setting the property runs OnValidationErrorChanged, which finds the element's
 * adorner layer and adds an adorner for the first non-empty text, re-renders the existing adorner
 * without fade-in when the text changes, or removes it and clears the glow when the text becomes
 * null or empty. OnRender reads the current text back from the element, so the property is the
 * only shared state.
 */
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	public class InputValidationErrorAdorner : Adorner
	{
		/// <summary>
		/// Null by default, meaning no error is shown; every change goes through
		/// OnValidationErrorChanged.
		/// </summary>
		public static readonly DependencyProperty ValidationErrorProperty = DependencyProperty
			.RegisterAttached("ValidationError", typeof( string ), typeof( InputValidationErrorAdorner ), new PropertyMetadata(
				null, OnValidationErrorChanged ) );

		/// <summary>
		/// Stays true until the text changes while this adorner is attached; from then on every
		/// render skips the fade-in.
		/// </summary>
		private bool _AnimateDrawing = true;

		public InputValidationErrorAdorner( UIElement adornedElement ) : base( adornedElement ) { }

		public static string GetValidationError( DependencyObject obj ) => (string)obj.GetValue( ValidationErrorProperty );

		public static void SetValidationError( DependencyObject obj, string value ) => obj.SetValue( ValidationErrorProperty, value );

		protected override void OnRender( DrawingContext drawingContext )
		{
			base.OnRender( drawingContext );
			// The cast throws if the property is set on something that is not a FrameworkElement.
			var adornedElement = (FrameworkElement)AdornedElement;
			var text = GetValidationError( adornedElement );

			if (!text.IsNullOrEmpty())
			{
				#region Shadow creation

				var shadowEffect = new DropShadowEffect
				{
					Color = Colors.Red,
					Direction = 0,
					ShadowDepth = 0,
					BlurRadius = 10,
					Opacity = 0.8
				};

				// Replaces any Effect the element already had; it is cleared again when the text
				// becomes empty.
				adornedElement.Effect = shadowEffect;

				#endregion

				#region Error message drawing

				var drawingGroup = new DrawingGroup();

				using (var dt = drawingGroup.Open())
				{
					var backgroundBrush = new SolidColorBrush( Color.FromRgb( 251, 227, 228 ) );
					var borderBrush = new SolidColorBrush( Color.FromRgb( 252, 207, 208 ) );
					var textBrush = new SolidColorBrush( Color.FromRgb( 147, 46, 33 ) );
					var typeface = new Typeface( new FontFamily( "Segoe UI" ), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal );
					var dpi = VisualTreeHelper.GetDpi( this ).PixelsPerDip;

					#pragma warning disable SA1305 // FieldNamesMustNotUseHungarianNotation
					// Text wraps at MaxTextWidth, so Height grows with the number of lines and the
					// box below grows with it.
					var formattedText = new FormattedText(
						text,
						System.Globalization.CultureInfo.CurrentUICulture,
						FlowDirection.LeftToRight,
						typeface,
						10,
						textBrush,
						dpi ) { MaxTextWidth = 5 * 37.795275590551178 };
					#pragma warning restore SA1305 // FieldNamesMustNotUseHungarianNotation

					// Box sits above the element. For example, text 50 wide and 13 high gives a
					// rect at x -2, y -33, 60 wide and 23 high, so its bottom edge is at -10.
					dt.DrawRoundedRectangle(
						backgroundBrush,
						new Pen( borderBrush, 1 ),
						new Rect(
							-2.0,
							-( formattedText.Height + 20 ),
							formattedText.Width + 10,
							formattedText.Height + 10 ),
						5,
						5 );

					// Offset inside the box. With a height of 13 the text starts at y -28, 5 below
					// the box top at -33, and at x 4, 6 right of the box's left edge.
					dt.DrawText( formattedText, new Point( 4, -( formattedText.Height + 15 ) ) );
				}

				drawingContext.DrawDrawing( drawingGroup );

				if (_AnimateDrawing)
				{
					drawingGroup.BeginAnimation( DrawingGroup.OpacityProperty, new DoubleAnimation( 0, 1, new Duration( System.TimeSpan.FromSeconds( 0.3 ) ) ) );
				}

				#endregion
			}
			else
			{
				adornedElement.Effect = null;
			}
		}

		private static void OnValidationErrorChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			var adornedElement = (FrameworkElement)sender;
			// Null when no adorner layer exists above the element, for example before it is in a
			// visual tree; the change is then ignored and no adorner is added later.
			var adornerLayer = AdornerLayer.GetAdornerLayer( adornedElement );

			var errorText = (string)e.NewValue;

			if (adornerLayer != null)
			{
				// GetAdorners returns null when the element has no adorners, which the ?. handles.
				var existingAdorner = adornerLayer.GetAdorners( adornedElement )?.OfType<InputValidationErrorAdorner>().FirstOrDefault();

				if (errorText.IsNullOrEmpty())
				{
					if (existingAdorner != null)
					{
						adornerLayer.Remove( existingAdorner );
					}

					adornedElement.Effect = null;
				}
				else if (existingAdorner == null)
				{
					adornerLayer.Add( new InputValidationErrorAdorner( adornedElement ) );
				}
				else
				{
					// OnRender rereads the new text itself, so invalidating is enough; the
					// animation is turned off so the updated message does not fade in again.
					existingAdorner._AnimateDrawing = false;
					existingAdorner.InvalidateVisual();
				}
			}
		}
	}
}
