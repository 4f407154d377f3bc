using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	///     A small table an element draws inside itself, e.g. the value table of a plot. Its
	///     <see cref="Location" /> is a fraction of the element's size; the table is kept inside the element.
	/// </summary>
	public class MiniTable : ISerializable
	{
		/// <summary>
		///     The font of a new table.
		/// </summary>
		public static readonly FontStyle DefaultFont = FontStyle.DefaultFontStyle;

		private readonly Element _Element;

		public MiniTable(Element element)
		{
			_Element = element ?? throw new ArgumentNullException(nameof(element));
		}

		/// <summary>
		///     Where the table sits in the element: (0, 0) is the top left, (1, 1) the bottom right corner.
		/// </summary>
		public Point Location { get; set; }

		[I18NName("Prop.Visible", typeof(MiniTable))]
		[I18NDescription("Visible", typeof(MiniTable))]
		[EditorProperty]
		public bool Visible { get; set; }

		[I18NName("Prop.Font", typeof(MiniTable))]
		[I18NDescription("Font", typeof(MiniTable))]
		[EditorProperty]
		public FontStyle Font { get; set; } = DefaultFont;

		/// <summary>
		///     The horizontal and vertical space around the text of a cell, both sides together.
		/// </summary>
		public UnitSize Padding { get; set; } = new UnitSize(1, 1, PageUnit.Mm);

		/// <summary>
		///     The size the table may take; its width is shared by the fill columns. Without it they take the
		///     width of their cells.
		/// </summary>
		public UnitSize MaximumTableSize { get; set; } = UnitSize.Empty;

		/// <summary>
		///     The pen of the frame around the table; none without it.
		/// </summary>
		public PenStyle Border { get; set; }

		/// <summary>
		///     Whether dividers on the edge of the table are left out, so the frame is drawn alone there.
		/// </summary>
		public bool BorderIgnoresDivider { get; set; }

		/// <summary>
		///     The angle in degrees by which the table is drawn turned about its centre.
		/// </summary>
		public double RotationAngle { get; set; }

		public MiniTableData TableData { get; set; } = new MiniTableData();

		/// <summary>
		///     The size of the table with its current data.
		/// </summary>
		public UnitSize GetSize()
		{
			var size = Layout();
			return new UnitSize(size.Width, size.Height, PageUnit.Mm);
		}

		/// <summary>
		///     The top left corner of the table in the element.
		/// </summary>
		public UnitPoint GetLocation()
		{
			var location = GetLocation(Layout());
			return new UnitPoint(location.X, location.Y, PageUnit.Mm);
		}

		/// <summary>
		///     Draws the table in the coordinates of its element.
		/// </summary>
		public void Render(DrawingContext dc)
		{
			if (TableData == null)
				return;

			var size = Layout();
			var location = GetLocation(size);
			var rotated = Math.Abs(RotationAngle) > 1e-12;
			if (rotated)
				dc.PushTransform(new RotateTransform(RotationAngle, location.X + size.Width / 2, location.Y + size.Height / 2));

			TableData.Render(dc, location, Font ?? DefaultFont, Padding, Border?.CreatePen(), BorderIgnoresDivider);

			if (rotated)
				dc.Pop();
		}

		private Size Layout()
		{
			if (TableData == null)
				return new Size(0, 0);

			var maximumWidth = MaximumTableSize.AsMm.IsEmpty ? (double?)null : MaximumTableSize.Width.AsMm;
			return TableData.Layout(Font ?? DefaultFont, Padding, maximumWidth);
		}

		/// <summary>
		///     Places the table at its relative location, moved back inside the element where it would stick out.
		/// </summary>
		private Point GetLocation(Size size)
		{
			var elementSize = _Element.Transform.Size.AsMm;
			var x = Math.Max(0, Math.Min(Location.X * elementSize.Width, elementSize.Width - size.Width));
			var y = Math.Max(0, Math.Min(Location.Y * elementSize.Height, elementSize.Height - size.Height));
			return new Point(x, y);
		}

		/// <summary>
		///     Writes the settings of the table; the data is filled by the element.
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			node.WriteStringElement(nameof(Location), Location.ToString(CultureInfo.InvariantCulture));
			node.WriteBooleanElement(nameof(Visible), Visible);
			node.PushNode(nameof(Font));
			(Font ?? DefaultFont).Serialize(node);
			node.PopNode();
		}

		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case nameof(Location):
					Location = WpfTools.ParsePoint(node.ReadStringElement());
					return true;
				case nameof(Visible):
					Visible = node.ReadBooleanElement();
					return true;
				case nameof(Font):
					Font = FontStyle.Deserialize(node);
					return true;
			}

			return false;
		}
	}
}
