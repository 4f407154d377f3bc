// Part of the serialization stand-in: colours (System.Windows.Media.Color) as "#AARRGGBB" texts. Kept apart from the nodes
// so that reading and writing other values needs no WPF.
using System.Globalization;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	public static class ColorSerializationExtensions
	{
		public static void WriteColorElement(this IWritableNode node, string name, Color color)
		{
			node.WriteValueElement(name, Format(color));
		}

		public static void WriteColorAttribute(this IWritableNode node, string name, Color color)
		{
			node.WriteStringAttribute(name, Format(color));
		}

		public static Color ReadColorElement(this IReadableNode node)
		{
			return Parse(node.ReadStringElement());
		}

		public static Color ReadColorAttribute(this IReadableNode node, string name)
		{
			return Parse(node.ReadStringAttribute(name));
		}

		private static string Format(Color color)
		{
			return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
		}

		/// <summary>
		/// Reads "#AARRGGBB" or "#RRGGBB"; any other text goes through WPF's colour names.
		/// </summary>
		private static Color Parse(string text)
		{
			text = text?.Trim() ?? string.Empty;
			if (text.StartsWith("#") && (text.Length == 9 || text.Length == 7) && uint.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
			{
				if (text.Length == 7)
					value |= 0xFF000000;

				return Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			}

			return (Color)ColorConverter.ConvertFromString(text);
		}
	}
}
