/*
 * Maps label styling values onto WPF binding targets through one-way value converters: font and
 * brush styles become brushes, border styles become per-side thickness or negative half margins,
 * and System.Drawing.ContentAlignment becomes separate horizontal and vertical WPF alignments.
 * Every converter answers an input of the wrong type with DependencyProperty.UnsetValue, so the
 * binding falls back to its default. Every ConvertBack also returns UnsetValue, so no value is
 * ever pushed back to the source.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.Converters
{
	public class FontStyleToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not FontStyle style)
				return DependencyProperty.UnsetValue;

			// Passes the style's own Brush through unchanged; no new brush is built here.
			return style.Brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}

	public class BorderStyleToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not BorderStyle style)
				return DependencyProperty.UnsetValue;

			return style.Pen.Brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}

	public class BorderStyleToThicknessConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not BorderStyle style)
				return DependencyProperty.UnsetValue;

			// At 96 pixels per inch and 25.4 mm per inch, a 1 mm pen becomes about 3.78 px and a
			// 0.5 mm pen about 1.89 px.
			var thickness = style.Pen.Width * 3.7795275590551185; // mm -> px
			var borderType = style.Type;
			// Only the sides whose flag is set in the border type get the width. For example,
			// Left|Bottom with a 1 mm pen gives (3.78, 0, 0, 3.78).
			return new Thickness(
					borderType.HasFlag(BorderType.Left) ? thickness : 0,
					borderType.HasFlag(BorderType.Top) ? thickness : 0,
					borderType.HasFlag(BorderType.Right) ? thickness : 0,
					borderType.HasFlag(BorderType.Bottom) ? thickness : 0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}

	public class BorderStyleToNegativeHalfMarginConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is BorderStyle style)
			{
				// Same per-side rule as the thickness converter, but negated and halved. A 2 mm
				// pen gives about -3.78 px on each bordered side, which offsets half the border
				// width.
				var thickness = style.Pen.Width * 3.7795275590551185 / -2; // mm -> px
				var borderType = style.Type;
				return new Thickness(
					borderType.HasFlag(BorderType.Left) ? thickness : 0,
					borderType.HasFlag(BorderType.Top) ? thickness : 0,
					borderType.HasFlag(BorderType.Right) ? thickness : 0,
					borderType.HasFlag(BorderType.Bottom) ? thickness : 0);
			}

			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}

	public class BrushStyleToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not BrushStyle style)
				return DependencyProperty.UnsetValue;

			// The brush is built by CreateBrush on every conversion rather than read from a stored
			// property.
			return style.CreateBrush();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}

	public class ContentAlignmentToHorizontalAlignmentConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is ContentAlignment contentAlignment)
			{
				var intContentAlignment = (int)contentAlignment;
				// The masks pick the left, centre and right columns of ContentAlignment.
				// MiddleRight (64) fails the first two masks and matches 1092, giving Right. A
				// value with no bits set gets UnsetValue.
				if ((intContentAlignment & 273) != 0) // 1 + 16 + 256
				{
					return HorizontalAlignment.Left;
				}
				if ((intContentAlignment & 546) != 0) // 2 + 32 + 512
				{
					return HorizontalAlignment.Center;
				}
				if ((intContentAlignment & 1092) != 0) // 4 + 64 + 1024
				{
					return HorizontalAlignment.Right;
				}
			}

			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}

	public class ContentAlignmentToVerticalAlignmentConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is ContentAlignment contentAlignment)
			{
				var intContentAlignment = (int)contentAlignment;
				// The masks pick the top, middle and bottom rows. MiddleRight (64) gives 64 & 7 =
				// 0 and 64 & 112 = 64, so it becomes Center.
				if ((intContentAlignment & 7) != 0) // 1 + 2 + 4
				{
					return VerticalAlignment.Top;
				}
				if ((intContentAlignment & 112) != 0) // 16 + 32 + 64
				{
					return VerticalAlignment.Center;
				}
				if ((intContentAlignment & 1792) != 0) // 256 + 512 + 1024
				{
					return VerticalAlignment.Bottom;
				}
			}

			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
