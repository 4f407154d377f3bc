/*
 * Holds four-sided spacing as UnitValues and converts it to and from serialized nodes and
 * list-separated text, and shrinks a rectangle by it. Serialize and ToString write a single value
 * when all sides match, and Deserialize and Parse expand that single value back to all four sides.
 * Equality compares the four sides, and Apply works in millimetres.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Size = Zenlelio.WELVIREL.Globals.UnitSize;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	[ResourceSerializable(typeof(Padding), "Serialize", "Deserialize")]
	[EditorProperty(PresenterType = typeof(PaddingPropertyViewModel))]
	public class Padding
	{
		/// <summary>
		/// Shared zero padding; Parse returns this same instance for empty text or an all-zero
		/// result.
		/// </summary>
		public static readonly Padding Empty = new Padding();

		public Padding()
			: this(UnitValue.Zero)
		{
		}

		public Padding(UnitValue all)
		{
			this.Bottom = this.Top =
				this.Left = this.Right = all;
		}

		public Padding(UnitValue top, UnitValue left, UnitValue right, UnitValue bottom)
		{
			this.Top = top;
			this.Bottom = bottom;
			this.Left = left;
			this.Right = right;
		}

		[Browsable(false)]
		public bool AllEqual
		{
			get
			{
				// Decides whether Serialize and ToString write one value instead of four.
				return this.Top == this.Bottom && this.Top == this.Left && this.Top == this.Right;
			}
		}

		[I18NDescription("Bottom", typeof(Padding))]
		public UnitValue Bottom { get; private set; }

		[Browsable(false)]
		public UnitValue Horizontal
		{
			get
			{
				return this.Left + this.Right;
			}
		}

		[I18NDescription("Left", typeof(Padding))]
		public UnitValue Left { get; private set; }

		[I18NDescription("Right", typeof(Padding))]
		public UnitValue Right { get; private set; }

		[I18NDescription("Top", typeof(Padding))]
		public UnitValue Top { get; private set; }

		[Browsable(false)]
		public UnitValue Vertical
		{
			get
			{
				return this.Top + this.Bottom;
			}
		}

		/// <summary>
		/// Sides with no matching child node stay zero, and unknown node names are ignored. Nodes
		/// are applied in order, so "All" followed by "Top" keeps the later Top, while "Top"
		/// followed by "All" loses it.
		/// </summary>
		public static Padding Deserialize(IReadableNode rootNode)
		{
			var top = UnitValue.Zero;
			var bottom = UnitValue.Zero;
			var left = UnitValue.Zero;
			var right = UnitValue.Zero;

			foreach(var node in rootNode.ReadNodes())
			{
				switch(node.Name)
				{
					case "All":
						var all = node.ReadSerializableElement<UnitValue>();
						right = left = all;
						bottom = top = all;
						break;
					case "Top":
						top = node.ReadSerializableElement<UnitValue>();
						break;
					case "Bottom":
						bottom = node.ReadSerializableElement<UnitValue>();
						break;
					case "Left":
						left = node.ReadSerializableElement<UnitValue>();
						break;
					case "Right":
						right = node.ReadSerializableElement<UnitValue>();
						break;
				}
			}

			return new Padding(top, left, right, bottom);
		}

		/// <summary>
		/// Two nulls count as equal and one null does not; otherwise every side must match.
		/// </summary>
		private static bool Equals(Padding a, Padding b)
		{
			if(a == null && b == null)
				return true;

			if(a == null || b == null)
				return false;

			if(a.Top.Equals(b.Top))
				if(a.Bottom.Equals(b.Bottom))
					if(a.Left.Equals(b.Left))
						return a.Right.Equals(b.Right);

			return false;
		}

		public static Padding Parse(string str)
		{
			return Parse(str, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// With a null culture, the separator comes from the current culture, while the UnitValues
		/// are still parsed with null.
		/// </summary>
		public static Padding Parse(string str, CultureInfo culture)
		{
			var padding = Padding.Empty;
			var separator = culture != null ? culture.TextInfo.ListSeparator : CultureInfo.CurrentCulture.TextInfo.ListSeparator;

			str = str.Trim();
			if(str.Length > 0)
			{
				// Only one or four parts are accepted; two or three throw a FormatException.
				var parts = str.Split(new[] { separator }, StringSplitOptions.None);

				if(parts.Length == 1)
				{
					padding = new Padding(UnitValue.Parse(parts[0], culture));
				}
				else if(parts.Length == 4)
				{
					// By the constructor's parameter order, the four parts become top, left, right
					// and bottom, which is the order ToString writes them in.
					var top = UnitValue.Parse(parts[0], culture);
					var right = UnitValue.Parse(parts[1], culture);
					var bottom = UnitValue.Parse(parts[2], culture);
					var left = UnitValue.Parse(parts[3], culture);

					padding = new Padding(top, right, bottom, left);
				}
				else
				{
					throw new FormatException("Invalid format: " + str);
				}

				// Any all-zero result is swapped for the shared Empty instance.
				if(Padding.Empty.Equals(padding))
					padding = Padding.Empty;
			}

			return padding;
		}

		/// <summary>
		/// Offsets the origin by Left and Top and shrinks the size by both sides, clamping width
		/// and height at zero. Example: location (10, 20) mm with size 100 × 50 mm, and sides left
		/// 5, right 5, top 2, bottom 3, gives a rect at (15, 22) of 90 × 45.
		/// </summary>
		public Rect Apply(UnitPoint location, Size size)
		{
			var original = new Rect(location.AsMm, size.AsMm);
			return new Rect(original.Left + this.Left.AsMm,
				original.Top + this.Top.AsMm,
				Math.Max(0d, original.Width - this.Left.AsMm - this.Right.AsMm),
				Math.Max(0d, original.Height - this.Top.AsMm - this.Bottom.AsMm));
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as Padding);
		}

		public bool Equals(Padding other)
		{
			return Padding.Equals(this, other);
		}

		public override int GetHashCode()
		{
			// XOR of the four hashes, so any padding with four equal sides hashes to zero.
			return this.Top.GetHashCode() ^ this.Bottom.GetHashCode() ^ this.Left.GetHashCode() ^ this.Right.GetHashCode();
		}

		public void Serialize(IWritableNode node)
		{
			// A single "All" element is written, which Deserialize expands back to four equal
			// sides.
			if(this.AllEqual)
			{
				node.WriteSerializableElement("All", this.Top);
			}
			else
			{
				node.WriteSerializableElement("Top", this.Top);
				node.WriteSerializableElement("Bottom", this.Bottom);
				node.WriteSerializableElement("Left", this.Left);
				node.WriteSerializableElement("Right", this.Right);
			}
		}

		public override string ToString()
		{
			return this.ToString(CultureInfo.InvariantCulture);
		}

		public string ToString(CultureInfo culture)
		{
			if(this.AllEqual)
			{
				return this.Top.ToString(culture, true);
			}
			else
			{
				// A space follows the separator, and four-value output is ordered top, left,
				// right, bottom.
				var separator = (culture != null ? culture.TextInfo.ListSeparator : CultureInfo.CurrentCulture.TextInfo.ListSeparator) + " ";
				var sb = new StringBuilder(20);

				sb.Append(this.Top.ToString(culture, true));
				sb.Append(separator);
				sb.Append(this.Left.ToString(culture, true));
				sb.Append(separator);
				sb.Append(this.Right.ToString(culture, true));
				sb.Append(separator);
				sb.Append(this.Bottom.ToString(culture, true));

				return sb.ToString();
			}
		}
	}
}
