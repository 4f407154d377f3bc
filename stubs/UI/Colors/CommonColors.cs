// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Colors.CommonColors: the shared colors of the user
// interface (the signal colors of the icons, the color that marks search hits).
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.UI.Colors
{
	public static class CommonColors
	{
		public static readonly Color IconsRedColor = Color.FromRgb(0xE0, 0x30, 0x30);
		public static readonly Color IconsRedHotColor = Color.FromRgb(0xFF, 0x50, 0x50);
		public static readonly Color IconsGreenColor = Color.FromRgb(0x40, 0xA0, 0x40);
		public static readonly Color IconsYellowColor = Color.FromRgb(0xF0, 0xC0, 0x20);
		public static readonly Color IconsYellowHotColor = Color.FromRgb(0xFF, 0xD8, 0x40);
		public static readonly Color IconsBlueColor = Color.FromRgb(0x30, 0x70, 0xC0);
		public static readonly Color SearchHighlightColor = Color.FromRgb(0xFF, 0xE0, 0x60);

		public static readonly SolidColorBrush IconsRedBrush = CreateBrush(IconsRedColor);
		public static readonly SolidColorBrush IconsRedHotBrush = CreateBrush(IconsRedHotColor);
		public static readonly SolidColorBrush IconsGreenBrush = CreateBrush(IconsGreenColor);
		public static readonly SolidColorBrush IconsBlueBrush = CreateBrush(IconsBlueColor);

		private static SolidColorBrush CreateBrush(Color color)
		{
			var brush = new SolidColorBrush(color);
			brush.Freeze();
			return brush;
		}
	}
}
