// Stand-in for the outside control Zenlelio.WELVIREL.PiWeb.UI.Controls.LightTextBlock: a light text element that
// draws one line of text itself; derived classes give the text and may change the brushes for one rendering.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public class LightTextBlock : FrameworkElement
	{
		#region dependency properties

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(nameof(Text), typeof(string), typeof(LightTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty PaddingProperty =
			DependencyProperty.Register(nameof(Padding), typeof(Thickness), typeof(LightTextBlock), new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty ForegroundProperty =
			TextElement.ForegroundProperty.AddOwner(typeof(LightTextBlock), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty BackgroundProperty =
			Panel.BackgroundProperty.AddOwner(typeof(LightTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty FontFamilyProperty =
			TextElement.FontFamilyProperty.AddOwner(typeof(LightTextBlock));

		public static readonly DependencyProperty FontSizeProperty =
			TextElement.FontSizeProperty.AddOwner(typeof(LightTextBlock));

		public static readonly DependencyProperty FontWeightProperty =
			TextElement.FontWeightProperty.AddOwner(typeof(LightTextBlock));

		public static readonly DependencyProperty TextTrimmingDirectionProperty =
			DependencyProperty.Register(nameof(TextTrimmingDirection), typeof(TextTrimmingDirection), typeof(LightTextBlock), new FrameworkPropertyMetadata(TextTrimmingDirection.None, FrameworkPropertyMetadataOptions.AffectsRender));

		#endregion

		#region properties

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public Thickness Padding
		{
			get => (Thickness)GetValue(PaddingProperty);
			set => SetValue(PaddingProperty, value);
		}

		public Brush Foreground
		{
			get => (Brush)GetValue(ForegroundProperty);
			set => SetValue(ForegroundProperty, value);
		}

		public Brush Background
		{
			get => (Brush)GetValue(BackgroundProperty);
			set => SetValue(BackgroundProperty, value);
		}

		public FontFamily FontFamily
		{
			get => (FontFamily)GetValue(FontFamilyProperty);
			set => SetValue(FontFamilyProperty, value);
		}

		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public FontWeight FontWeight
		{
			get => (FontWeight)GetValue(FontWeightProperty);
			set => SetValue(FontWeightProperty, value);
		}

		/// <summary>Where a text that does not fit is cut off.</summary>
		public TextTrimmingDirection TextTrimmingDirection
		{
			get => (TextTrimmingDirection)GetValue(TextTrimmingDirectionProperty);
			set => SetValue(TextTrimmingDirectionProperty, value);
		}

		/// <summary>Replaces <see cref="Foreground"/> for the current rendering when set.</summary>
		protected Brush InternalForeground { get; set; }

		/// <summary>Replaces <see cref="Background"/> for the current rendering when set.</summary>
		protected Brush InternalBackground { get; set; }

		/// <summary>Replaces <see cref="FontWeight"/> for the current rendering when set.</summary>
		protected FontWeight? InternalFontWeight { get; set; }

		#endregion

		#region methods

		/// <summary>The text to draw; by default <see cref="Text"/>.</summary>
		protected virtual string GetText()
		{
			return Text;
		}

		protected virtual void OnBeginRender()
		{
		}

		protected virtual void OnFinishedRendering()
		{
		}

		/// <summary>The width of the text, without padding.</summary>
		public double MeasureText()
		{
			var text = GetText();
			return string.IsNullOrEmpty(text) ? 0 : CreateFormattedText(text, FontWeight, Foreground).WidthIncludingTrailingWhitespace;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			var text = GetText() ?? string.Empty;
			var formatted = CreateFormattedText(text, FontWeight, Foreground);
			return new Size(formatted.WidthIncludingTrailingWhitespace + Padding.Left + Padding.Right, formatted.Height + Padding.Top + Padding.Bottom);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			OnBeginRender();
			try
			{
				var background = InternalBackground ?? Background;
				if (background != null)
					drawingContext.DrawRectangle(background, null, new Rect(RenderSize));

				var text = GetText();
				if (string.IsNullOrEmpty(text))
					return;

				var formatted = CreateFormattedText(text, InternalFontWeight ?? FontWeight, InternalForeground ?? Foreground);
				formatted.MaxTextWidth = System.Math.Max(1, RenderSize.Width - Padding.Left - Padding.Right);
				formatted.MaxLineCount = 1;
				formatted.Trimming = TextTrimmingDirection == TextTrimmingDirection.None ? TextTrimming.None : TextTrimming.CharacterEllipsis;
				drawingContext.DrawText(formatted, new Point(Padding.Left, Padding.Top));
			}
			finally
			{
				OnFinishedRendering();
			}
		}

		private FormattedText CreateFormattedText(string text, FontWeight weight, Brush foreground)
		{
			var typeface = new Typeface(FontFamily ?? SystemFonts.MessageFontFamily, FontStyles.Normal, weight, FontStretches.Normal);
			return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, foreground ?? Brushes.Black);
		}

		#endregion
	}
}
