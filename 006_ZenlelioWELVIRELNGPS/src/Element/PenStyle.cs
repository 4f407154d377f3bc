using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using WpfDashStyle = System.Windows.Media.DashStyle;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	///     The pen style defines how an element is drawn.
	/// </summary>
	[ResourceSerializable(typeof(PenStyle), "Serialize", "Deserialize")]
	[EditorProperty(PresenterType = typeof(PenStylePropertyViewModel))]
	public sealed class PenStyle
	{
		/// <summary>
		///     Minimum line thickness.
		/// </summary>
		private const double MinimumPenWidth = 0.01;

		/// <summary>
		///     Default line width.
		/// </summary>
		public const double DefaultWidth = 0.3;

		/// <summary>
		/// Holds the dash style apart from the pen because the WPF pen only carries the scaled WPF
		/// dashes, and the GDI+ conversion, equality and serialization need the original enum
		/// value.
		/// </summary>
		private DashStyle _DashStyle = DefaultDashStyle;

		/// <summary>
		///     Pen that represents this pen style.
		/// </summary>
		private Pen _Pen;

		/// <summary>
		///     default initializer
		/// </summary>
		public PenStyle()
		{
			_Pen = _DefaultPen;
		}

		public PenStyle(Color color, double width = DefaultWidth)
			: this(Color2FrozenBrush(color), width)
		{
		}

		public PenStyle(SolidColorBrush color, double width = DefaultWidth)
		{
			// Widths are clamped to at least 0.01 and rounded to two decimals, so 0.004 becomes
			// 0.01 and 0.456 becomes 0.46; equality and hashing compare these rounded values.
			_Pen = new Pen(color, Math.Round(Math.Max(MinimumPenWidth, width), 2))
			{
				MiterLimit = 1
			};
			// Pens are frozen so one instance can be shared between styles, as the copy
			// constructor and CreatePen do, without later changes showing through.
			_Pen.Freeze();
		}

		public PenStyle(Color color, double width, DashStyle dashStyle)
            : this(Color2FrozenBrush(color), width, dashStyle)
		{
		}

		public PenStyle(SolidColorBrush color, double width, DashStyle dashStyle)
		{
			// Custom dashes cannot be stored as an enum value alone, so they fall back to the
			// default solid style.
			if (dashStyle == DashStyle.Custom)
			{
				dashStyle = DefaultDashStyle;
			}

			width = Math.Round(Math.Max(MinimumPenWidth, width), 2);

			_Pen = new Pen(color, width)
			{
				DashStyle = CreateWpfDashStyle(dashStyle, width),
				MiterLimit = 1
			};

			_Pen.Freeze();
			// Set after the Custom replacement so the stored enum matches the dashes actually on
			// the pen.
			_DashStyle = dashStyle;
		}

		public PenStyle(PenStyle other)
		{
			// Shares the frozen pen instead of building a new one; this works only because the pen
			// can no longer change.
			_Pen = other._Pen;
			_DashStyle = other._DashStyle;
		}

		public PenStyle(PenStyle other, SolidColorBrush color)
		{
			// Reuses the other pen's already scaled dashes, so no rescaling for width is needed
			// here.
			_Pen = new Pen(color, other.Width)
			{
				DashStyle = other._Pen.DashStyle,
				MiterLimit = 1
			};
			_Pen.Freeze();
			_DashStyle = other._DashStyle;
		}

		public PenStyle(PenStyle other, Color color)
		{
			// This brush is not frozen, unlike the brushes built by Color2FrozenBrush.
			_Pen = new Pen(new SolidColorBrush(color), other.Width)
			{
				DashStyle = other._Pen.DashStyle,
				MiterLimit = 1
			};
			_Pen.Freeze();
			_DashStyle = other._DashStyle;
		}

		/// <summary>
		///     Default line color.
		/// </summary>
		public static readonly SolidColorBrush DefaultColor = Brushes.Black;

		/// <summary>
		///     Default line dash style.
		/// </summary>
		public static readonly DashStyle DefaultDashStyle = DashStyle.Solid;

		/// <summary>
		///     Standard line color, width and style.
		/// </summary>
		private static Pen _DefaultPen = new Pen(DefaultColor, DefaultWidth) { MiterLimit = 1 };

		/// <summary>
		///     Standard line color, width and style.
		/// </summary>
		public static readonly PenStyle DefaultPen;

		/// <summary>
		///     Conversion factor from millimeters to points.
		/// </summary>
		public const double MmToPt = 2.835271;

		static PenStyle()
		{
			// The shared default pen must be frozen before DefaultPen wraps it, because the
			// parameterless constructor uses it directly.
			_DefaultPen.Freeze();
			DefaultPen = new PenStyle();
		}

		[Browsable(false)]
		public SolidColorBrush Brush
		{
			get { return (SolidColorBrush)_Pen.Brush; }
		}

		/// <summary>
		///     Color of the line.
		/// </summary>
		[Style(false)]
		[I18NDescription("Color", typeof(PenStyle))]
		public Color Color
		{
			get { return Brush.Color; }
		}

		/// <summary>
		///     Line thickness in millimeters.
		/// </summary>
		[I18NDescription("Width", typeof(PenStyle))]
		public double Width
		{
			get { return _Pen.Thickness; }
		}

		/// <summary>
		///     Style of the line.
		/// </summary>
		[I18NDescription("DashStyle", typeof(PenStyle))]
		public DashStyle DashStyle
		{
			get { return _DashStyle; }
		}

        /// <summary>
		///     Returns a pen that uses the same color and thickness as the style.
		/// </summary>
		/// <returns>A WPF pen that uses the same color and thickness as this style.</returns>
		public Pen CreatePen()
        {
			// Returns the shared frozen pen itself rather than a new one, so callers cannot modify
			// it.
			return _Pen;
		}

		/// <summary>
		///     Converts a <see cref="DashStyle" /> into a <see cref="WpfDashStyle" />.
		/// </summary>
		/// <param name="dashStyle"><see cref="DashStyle" /> value to convert.</param>
		/// <param name="width"> width of pen the given given <paramref name="dashStyle"/> applies to.</param>
		/// <returns>WPF style equivalent to <paramref name="dashStyle" />.</returns>
		public static WpfDashStyle CreateWpfDashStyle(DashStyle dashStyle, double width)
		{
			var result = WpfTools.ConvertDashStyle(dashStyle);

			// Dash lengths in WPF scale with pen thickness, so pens thinner than this reference
			// line thickness get proportionally longer dashes. Example: width 0.1 gives a factor
			// of about 2.65, so a dash of 2 becomes about 5.29; at this width or above the factor
			// is 1 or less and the dashes stay unchanged.
			double defaultPenLength = 0.26458333333333334 / width;

			if (result.Dashes.Count > 0 && defaultPenLength > 1)
			{
				var newDashs = new DoubleCollection(result.Dashes.Count);

				foreach (double d in result.Dashes)
				{
					double newDash = d;
					// Zero-length entries stay zero so round-capped dots keep their meaning.
					if (d > 0.0)
						newDash = d * defaultPenLength;
					newDashs.Add(newDash);
				}

				result = new WpfDashStyle(newDashs, result.Offset);
				// Frozen so the rescaled style can sit on a frozen pen.
				result.Freeze();
			}


			return result;
		}

		/// <summary>
		///     Compare
		/// </summary>
		/// <param name="obj">other instance to compare to.</param>
		public override bool Equals(object obj)
		{
			PenStyle literalPenStyle = obj as PenStyle;
			if (literalPenStyle != null)
			{
				// Compares only color, width and the dash enum; the pen instances themselves are
				// not compared, so styles built in different ways can still be equal.
				if (literalPenStyle.Brush.Color.Equals(Brush.Color))
				{
					if (literalPenStyle.Width.Equals(Width))
					{
						return literalPenStyle.DashStyle.Equals(DashStyle);
					}
				}
			}
			return false;
		}

		private static SolidColorBrush Color2FrozenBrush(Color color)
		{
			var result = new SolidColorBrush(color);
			result.Freeze();
			return result;
		}

		/// <summary>
		///     Calculates the equivalent GDI+ style.
		/// </summary>
		/// <returns>The equivalent GDI+ style.</returns>
		public System.Drawing.Pen ToGdiPlusPen()
		{
			return new System.Drawing.Pen(Brush.Color.ConvertColor(), (float)Width)
			{
				DashStyle = DashStyle,
			};
		}

		/// <summary>
		///     GetHashCode
		/// </summary>
		public override int GetHashCode()
		{
			// Uses the same three fields as Equals, so equal styles always produce the same hash.
			return Brush.Color.GetHashCode() ^ Width.GetHashCode() ^ DashStyle.GetHashCode();
		}

		/// <summary>
		///     Serializes pen style.
		/// </summary>
		/// <param name="node"><see cref="IWritableNode" />.</param>
		public void Serialize(IWritableNode node)
		{
			// Only values that differ from the defaults are written, so a style with all defaults
			// produces an empty node; Deserialize treats that as DefaultPen.
			if (Brush.Color != Colors.Black)
				node.WriteColorElement("Color", Brush.Color);

			// do not rely on floating point equality, use double delta ... 
			if (!Width.IsEqualTo(DefaultWidth))
				node.WriteDoubleElement("Width", Width);

			if (DashStyle != DefaultDashStyle)
				node.WriteEnumElement("DashStyle", DashStyle);
		}

		/// <summary>
		///     Deserializes pen style.
		/// </summary>
		/// <param name="rootNode"><see cref="IReadableNode" />.</param>
		/// <returns>Pen style.</returns>
		public static PenStyle Deserialize(IReadableNode rootNode)
		{
			double width = DefaultWidth;
			var color = Brushes.Black;
			var dashstyle = DefaultDashStyle;

			bool noNodes = true;
			foreach (IReadableNode node in rootNode.ReadNodes())
			{
				noNodes = false;
				switch (node.Name)
				{
					case "Color":
						// Frozen to match the brushes built by the constructors.
						color = (SolidColorBrush)new SolidColorBrush(node.ReadColorElement()).GetAsFrozen();
						break;
					case "Width":
						// Uses the same clamp and rounding as the constructors, so a loaded width
						// compares equal to a freshly built one.
						width = Math.Round(Math.Max(MinimumPenWidth, node.ReadDoubleElement()), 2);
						break;
					case "DashStyle":
						dashstyle = node.ReadEnumElement<DashStyle>();
						// Custom is replaced with the default here as well, in case the value
						// comes from an external file.
						if (dashstyle == DashStyle.Custom)
							dashstyle = DefaultDashStyle;
						break;
				}
			}
			// An empty node or all-default values return the shared DefaultPen instance rather
			// than a new object; any unknown element names were skipped above.
			if (noNodes || width.Equals(DefaultWidth) && color.Color.Equals(DefaultColor.Color) && dashstyle.Equals(DefaultDashStyle))
			{
				return DefaultPen;
			}
			return new PenStyle(color, width, dashstyle);
		}
	}
}
