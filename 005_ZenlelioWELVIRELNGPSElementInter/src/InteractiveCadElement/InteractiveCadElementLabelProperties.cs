/*
 * Attached properties that push label styling onto concrete WPF elements from their change
 * callbacks. A brush style sets a Border's Background, a border style sets a Border's thickness
 * and brush, and a font style sets a TextBlock's font, foreground and decorations. The callbacks
 * fire only when a value changes, so an element whose property is never set keeps its own
 * defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.InteractiveCadElement
{
	public static class InteractiveCadElementLabelProperties
	{
		public static readonly DependencyProperty ElementFontStyleProperty = DependencyProperty.RegisterAttached("ElementFontStyle", typeof(FontStyle), typeof(InteractiveCadElementLabelProperties), new PropertyMetadata(null, OnElementFontStyleChanged));
		public static readonly DependencyProperty ElementBrushStyleProperty = DependencyProperty.RegisterAttached("ElementBrushStyle", typeof(BrushStyle), typeof(InteractiveCadElementLabelProperties), new PropertyMetadata(null, OnElementBrushStyleChanged));
		public static readonly DependencyProperty ElementBorderStyleProperty = DependencyProperty.RegisterAttached("ElementBorderStyle", typeof(BorderStyle), typeof(InteractiveCadElementLabelProperties), new PropertyMetadata(null, OnElementBorderStyleChanged));

		public static BrushStyle GetElementBrushStyle(DependencyObject obj)
		{
			return (BrushStyle)obj.GetValue(ElementBrushStyleProperty);
		}

		public static void SetElementBrushStyle(DependencyObject obj, BrushStyle value)
		{
			obj.SetValue(ElementBrushStyleProperty, value);
		}

		private static void OnElementBrushStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The property may be set on any element, but only a Border is styled; any other
			// element is left untouched.
			if ((d as Border) is not { } border)
			{
				return;
			}

			// Clearing the style (null) removes the background instead of leaving the previous
			// brush in place.
			if (e.NewValue is BrushStyle brushStyle)
			{
				border.Background = brushStyle.CreateBrush();
				return;
			}

			border.Background = null;
		}

		public static BorderStyle GetElementBorderStyle(DependencyObject obj)
		{
			return (BorderStyle)obj.GetValue(ElementBorderStyleProperty);
		}

		public static void SetElementBorderStyle(DependencyObject obj, BorderStyle value)
		{
			obj.SetValue(ElementBorderStyleProperty, value);
		}

		private static void OnElementBorderStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((d as Border) is not { } border)
			{
				return;
			}

			// A missing pen, a zero width, a missing brush and a fully transparent colour all lead
			// to the same result: no border at all, instead of an invisible border that still
			// takes up space.
			if (e.NewValue is not BorderStyle borderStyle || borderStyle.Pen == null || borderStyle.Pen.Width.IsEqualTo(0) || borderStyle.Pen.Brush == null || borderStyle.Pen.Brush.Color.A == 0)
			{
				border.BorderThickness = new Thickness(0);
				border.BorderBrush = null;
				return;
			}

			// A 0.25 mm pen becomes about 0.94 px, applied only to the sides flagged in the border
			// type.
			var thickness = borderStyle.Pen.Width * 3.7795275590551185; // mm -> px
			var borderType = borderStyle.Type;
			border.BorderThickness = new Thickness(
				borderType.HasFlag(BorderType.Left) ? thickness : 0,
				borderType.HasFlag(BorderType.Top) ? thickness : 0,
				borderType.HasFlag(BorderType.Right) ? thickness : 0,
				borderType.HasFlag(BorderType.Bottom) ? thickness : 0);
			border.BorderBrush = borderStyle.Pen.Brush;
		}

		public static FontStyle GetElementFontStyle(DependencyObject obj)
		{
			return (FontStyle)obj.GetValue(ElementFontStyleProperty);
		}

		public static void SetElementFontStyle(DependencyObject obj, FontStyle value)
		{
			obj.SetValue(ElementFontStyleProperty, value);
		}

		private static void OnElementFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((d as TextBlock) is not { } textBlock)
			{
				return;
			}

			// A null style resets every font property to the system message font, normal style and
			// weight, a black foreground and no decorations, so no value from an earlier style
			// lingers.
			var style = e.NewValue as FontStyle;

			textBlock.FontSize = style?.Size ?? SystemFonts.MessageFontSize;
			textBlock.FontStyle = style?.Typeface.Style ?? System.Windows.FontStyles.Normal;
			textBlock.FontWeight = style?.Typeface.Weight ?? FontWeights.Normal;
			textBlock.FontFamily = style?.Typeface.FontFamily ?? SystemFonts.MessageFontFamily;
			textBlock.Foreground = style?.Brush ?? Brushes.Black;
			textBlock.TextDecorations = style?.TextDecoration;
		}
	}
}
