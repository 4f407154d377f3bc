using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	///     A peak is the marker drawn at a point of a plot: its shape, its size on paper and whether it is
	///     filled with the colour of its pen.
	/// </summary>
	public sealed class Peak
	{
		/// <summary>
		///     Size of a peak created without one.
		/// </summary>
		public static readonly UnitValue DefaultSize = new UnitValue(2, PageUnit.Mm);

		public Peak(PeakType type, bool filled = false)
			: this(type, DefaultSize, filled)
		{
		}

		public Peak(PeakType type, UnitValue size, bool filled = false)
		{
			Type = type;
			Size = size;
			Filled = filled;
		}

		/// <summary>
		///     The shape of the peak.
		/// </summary>
		public PeakType Type { get; }

		/// <summary>
		///     The width and height of the peak on paper.
		/// </summary>
		public UnitValue Size { get; }

		/// <summary>
		///     Whether closed shapes are filled with the brush of the pen they are drawn with.
		/// </summary>
		public bool Filled { get; }

		/// <summary>
		///     Draws the peak with <paramref name="pen" />, centred on <paramref name="center" /> (paper
		///     coordinates in mm).
		/// </summary>
		public void DrawPeak(Pen pen, DrawingContext dc, Point center)
		{
			if (dc == null || pen == null)
				return;

			var half = Size.AsMm / 2;
			var fill = Filled ? pen.Brush : null;

			switch (Type)
			{
				case PeakType.Simple:
					dc.DrawLine(pen, new Point(center.X - half, center.Y - half), new Point(center.X + half, center.Y + half));
					dc.DrawLine(pen, new Point(center.X - half, center.Y + half), new Point(center.X + half, center.Y - half));
					break;
				case PeakType.Plus:
					dc.DrawLine(pen, new Point(center.X - half, center.Y), new Point(center.X + half, center.Y));
					dc.DrawLine(pen, new Point(center.X, center.Y - half), new Point(center.X, center.Y + half));
					break;
				case PeakType.Minus:
					dc.DrawLine(pen, new Point(center.X - half, center.Y), new Point(center.X + half, center.Y));
					break;
				case PeakType.Circle:
					dc.DrawEllipse(fill, pen, center, half, half);
					break;
				case PeakType.Sphere:
					dc.DrawEllipse(pen.Brush, pen, center, half, half);
					break;
				case PeakType.Diamond:
					DrawPolygon(dc, pen, fill,
						new Point(center.X, center.Y - half),
						new Point(center.X + half, center.Y),
						new Point(center.X, center.Y + half),
						new Point(center.X - half, center.Y));
					break;
				case PeakType.Triangle:
					DrawPolygon(dc, pen, fill,
						new Point(center.X, center.Y - half),
						new Point(center.X + half, center.Y + half),
						new Point(center.X - half, center.Y + half));
					break;
				case PeakType.OutOfWarning:
					DrawPolygon(dc, pen, fill,
						center,
						new Point(center.X + half, center.Y + 2 * half),
						new Point(center.X - half, center.Y + 2 * half));
					break;
			}
		}

		private static void DrawPolygon(DrawingContext dc, Pen pen, Brush fill, params Point[] points)
		{
			var geometry = new StreamGeometry();
			using (var context = geometry.Open())
			{
				context.BeginFigure(points[0], fill != null, true);
				for (var i = 1; i < points.Length; i++)
					context.LineTo(points[i], true, true);
			}

			geometry.Freeze();
			dc.DrawGeometry(fill, pen, geometry);
		}

		/// <summary>
		///     Writes the peak into <paramref name="node" />.
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			node.WriteEnumElement(nameof(Type), Type);
			node.WriteSerializableElement(nameof(Size), Size);
			node.WriteBooleanElement(nameof(Filled), Filled);
		}

		/// <summary>
		///     Reads a peak from the child nodes of <paramref name="rootNode" />; missing values keep the
		///     defaults of a simple, unfilled peak of the default size.
		/// </summary>
		public static Peak Deserialize(IReadableNode rootNode)
		{
			var type = PeakType.Simple;
			var size = DefaultSize;
			var filled = false;

			foreach (var node in rootNode.ReadNodes())
			{
				switch (node.Name)
				{
					case nameof(Type):
						type = node.ReadEnumElement<PeakType>();
						break;
					case nameof(Size):
						size = node.ReadSerializableElement<UnitValue>();
						break;
					case nameof(Filled):
						filled = node.ReadBooleanElement();
						break;
				}
			}

			return new Peak(type, size, filled);
		}
	}
}
