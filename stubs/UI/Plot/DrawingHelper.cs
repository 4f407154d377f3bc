// Stand-in for the outside class Zenlelio.WELVIREL.Plot.DrawingHelper: places formatted text inside a box by a
// System.Drawing.ContentAlignment (the horizontal part becomes the text's own alignment, the vertical part an offset).
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Zenlelio.WELVIREL.Plot
{
	public static class DrawingHelper
	{
		/// <summary>Sets the text's horizontal alignment from the column of <paramref name="alignment"/>.</summary>
		public static void ApplyContentAlignment(FormattedText text, ContentAlignment alignment)
		{
			switch (Column(alignment))
			{
				case 0: text.TextAlignment = TextAlignment.Left; break;
				case 1: text.TextAlignment = TextAlignment.Center; break;
				default: text.TextAlignment = TextAlignment.Right; break;
			}
		}

		/// <summary>
		/// The origin at which the text is drawn so that it sits in a box of <paramref name="size"/> at the place that
		/// <paramref name="alignment"/> names. The stand-in draws into unmirrored boxes only, so
		/// <paramref name="mirrorFormatVertically"/> changes nothing.
		/// </summary>
		public static Point AlignText(this FormattedText text, ContentAlignment alignment, Size size, bool mirrorFormatVertically = false)
		{
			// A text without a maximum width is aligned around its origin by its own TextAlignment; with one, it
			// is aligned inside that width.
			var blockWidth = text.MaxTextWidth > 0 ? text.MaxTextWidth : text.WidthIncludingTrailingWhitespace;
			var column = Column(alignment);
			var x = column == 0 ? 0 : column == 1 ? (size.Width - blockWidth) / 2 : size.Width - blockWidth;
			if (text.MaxTextWidth <= 0)
			{
				if (text.TextAlignment == TextAlignment.Center)
					x += blockWidth / 2;
				else if (text.TextAlignment == TextAlignment.Right)
					x += blockWidth;
			}

			var row = Row(alignment);
			var y = row == 0 ? 0 : row == 1 ? (size.Height - text.Height) / 2 : size.Height - text.Height;

			return new Point(x, y);
		}

		private static int Column(ContentAlignment alignment)
		{
			switch (alignment)
			{
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					return 1;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					return 2;
				default:
					return 0;
			}
		}

		private static int Row(ContentAlignment alignment)
		{
			switch (alignment)
			{
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					return 1;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					return 2;
				default:
					return 0;
			}
		}
	}
}
