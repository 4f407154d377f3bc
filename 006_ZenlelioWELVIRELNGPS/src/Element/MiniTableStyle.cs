using System.Drawing;
using System.Windows;
using Color = System.Windows.Media.Color;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// The look of a cell of a <see cref="MiniTable" />; every value that is not set is taken from the table.
	/// </summary>
	public sealed class MiniTableStyle
	{
		public MiniTableStyle(FontStyle font = null, FontWeight? fontWeight = null, Color? textColor = null, Color? backgroundColor = null,
			ContentAlignment? horizontalAlignment = null, Padding padding = null)
		{
			Font = font;
			FontWeight = fontWeight;
			TextColor = textColor;
			BackgroundColor = backgroundColor;
			HorizontalAlignment = horizontalAlignment;
			Padding = padding;
		}

		/// <summary>
		/// A copy of <paramref name="style" /> in which the values that are given replace its own.
		/// </summary>
		public MiniTableStyle(MiniTableStyle style, FontStyle font = null, FontWeight? fontWeight = null, Color? textColor = null,
			Color? backgroundColor = null, ContentAlignment? horizontalAlignment = null, Padding padding = null)
			: this(font ?? style?.Font, fontWeight ?? style?.FontWeight, textColor ?? style?.TextColor, backgroundColor ?? style?.BackgroundColor,
				horizontalAlignment ?? style?.HorizontalAlignment, padding ?? style?.Padding)
		{
		}

		public FontStyle Font { get; }

		public FontWeight? FontWeight { get; }

		public Color? TextColor { get; }

		public Color? BackgroundColor { get; }

		/// <summary>
		/// Where the text sits in the cell.
		/// </summary>
		public ContentAlignment? HorizontalAlignment { get; }

		/// <summary>
		/// The space between the cell border and its text.
		/// </summary>
		public Padding Padding { get; }
	}
}
