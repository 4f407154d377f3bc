using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ColorProvider
{
	/// <summary>
	/// An ordered list of colours that groups are coloured with; index n takes colour n, and the
	/// list starts over when the index passes its end.
	/// </summary>
	public sealed class ColorScheme
	{
		private readonly Color[] _Colors;
		private readonly SolidColorBrush[] _Brushes;

		public ColorScheme(params Color[] colors)
		{
			_Colors = colors?.ToArray() ?? new Color[0];
			_Brushes = _Colors.Select(CreateBrush).ToArray();
		}

		public static ColorScheme Default { get; } = new ColorScheme(
			Color.FromRgb(0xE6, 0x19, 0x4B),
			Color.FromRgb(0x3C, 0xB4, 0x4B),
			Color.FromRgb(0x43, 0x63, 0xD8),
			Color.FromRgb(0xF5, 0x82, 0x31),
			Color.FromRgb(0x91, 0x1E, 0xB4),
			Color.FromRgb(0x42, 0xD4, 0xF4),
			Color.FromRgb(0xF0, 0x32, 0xE6),
			Color.FromRgb(0xBF, 0xEF, 0x45),
			Color.FromRgb(0x46, 0x99, 0x90),
			Color.FromRgb(0x9A, 0x63, 0x24));

		public IReadOnlyList<Color> Colors => _Colors;

		/// <summary>
		/// Returns null for a negative index or a scheme without colours.
		/// </summary>
		public SolidColorBrush GetColor(int index)
		{
			if (index < 0 || _Brushes.Length == 0)
				return null;

			return _Brushes[index % _Brushes.Length];
		}

		public void Serialize(IWritableNode node)
		{
			foreach (Color color in _Colors)
				node.WriteColorElement("Color", color);
		}

		/// <summary>
		/// Reads the colours written by <see cref="Serialize"/>. With
		/// <paramref name="useDefaultWhenEmpty"/>, a node without colours gives <see cref="Default"/>.
		/// </summary>
		public static ColorScheme Deserialize(IReadableNode node, bool useDefaultWhenEmpty)
		{
			Color[] colors = node.ReadNodes("Color").Select(n => n.ReadColorElement()).ToArray();
			if (colors.Length == 0 && useDefaultWhenEmpty)
				return Default;

			return new ColorScheme(colors);
		}

		public override bool Equals(object obj)
		{
			return obj is ColorScheme other && _Colors.SequenceEqual(other._Colors);
		}

		public override int GetHashCode()
		{
			return _Colors.Aggregate(_Colors.Length, (hash, color) => hash * 31 ^ color.GetHashCode());
		}

		private static SolidColorBrush CreateBrush(Color color)
		{
			var brush = new SolidColorBrush(color);
			brush.Freeze();
			return brush;
		}
	}
}
