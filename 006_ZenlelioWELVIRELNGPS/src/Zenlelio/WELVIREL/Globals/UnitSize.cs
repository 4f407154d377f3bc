 using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Stores width and height in millimetres only, and never holds a negative extent.
	/// </summary>
	[EditorProperty(PresenterType = typeof(UnitSizePropertyViewModel))]
	public struct UnitSize : ISerializableValue
	{
		#region Members
		/// <summary>
		/// There are 25.4 mm per inch, so a 2 in x 1 in size is stored as 50.8 x 25.4 mm.
		/// </summary>
		private const Double FactorInchInMm = 25.4;

		/// <summary>
		/// Size.Empty has negative-infinity extents, which the constructor clamps to 0. Empty
		/// therefore equals Zero.
		/// </summary>
		public static readonly UnitSize Empty = new UnitSize(Size.Empty, PageUnit.Mm);
		public static readonly UnitSize Zero = new UnitSize(new Size(0, 0), PageUnit.Mm);

		#endregion

		#region Constants
		/// <summary>
		/// Only the first 'x' in the text splits width from height.
		/// </summary>
		private const Char Seperator = 'x';
		#endregion

		#region Properties

		[Browsable(false)]
		public Size AsInch
		{
			get
			{
				// This is derived on every read. For example, 50.8 x 25.4 mm reads as 2 x 1 in.
				return new Size(this.AsMm.Width / FactorInchInMm, this.AsMm.Height / FactorInchInMm);
			}

		}

		[Browsable(false)]
		public Size AsMm { get; private set; }

		[I18NDescription("Height", typeof(UnitSize))]
		public UnitValue Height
		{
			get
			{
				return new UnitValue(this.AsMm.Height, PageUnit.Mm, false);
			}
		}
		[I18NDescription("Width", typeof(UnitSize))]
		public UnitValue Width
		{
			get
			{
				return new UnitValue(this.AsMm.Width, PageUnit.Mm, false);
			}
		}
		#endregion
		/// <summary>
		/// Initializes a new instance of the <see cref="UnitSize"/> structure.
		/// </summary>
		/// <param name="width">The width it is in mm.</param>
		/// <param name="height">The height it is in mm.</param>
		public UnitSize(UnitValue width, UnitValue height)
			: this(width.AsMm, height.AsMm, PageUnit.Mm)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitSize" /> structure.
		/// </summary>
		/// <param name="value">The size.</param>
		/// <param name="unit">The size unit.</param>
		public UnitSize(Vector value, PageUnit unit = PageUnit.Mm)
			: this(value.X, value.Y, unit)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitSize" /> structure.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="unit">The size unit.</param>
		public UnitSize(Size value, PageUnit unit = PageUnit.Mm)
			: this(value.Width, value.Height, unit)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitSize"/> structure.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="unit">The unit of the values.</param>
		public UnitSize(Double width, Double height, PageUnit unit = PageUnit.Mm)
			: this()
		{
			// Any unit other than Inch is taken as millimetres.
			if (unit == PageUnit.Inch)
			{
				width *= FactorInchInMm;
				height *= FactorInchInMm;
			}

			// Negative extents are clamped to 0 after conversion, so -3 x 5 in becomes 0 x 127 mm.
			// NaN is not caught by Math.Max.
			this.AsMm = new Size(Math.Max(0, width), Math.Max(0, height));
		}

		#region External Operators

		/// <summary>
		/// Compares the specified sizes.
		/// </summary>
		/// <param name="size1">The first size.</param>
		/// <param name="size2">The second size.</param>
		/// <returns>True if <paramref name="size1" /> is equal to <paramref name="size2" />.</returns>
		public static bool operator ==(UnitSize size1, UnitSize size2)
		{
			// Defined through != so that both operators share the 1e-12 tolerance.
			return !(size1 != size2);
		}

		/// <summary>
		/// Casts the size to an unit point explicitly.
		/// </summary>
		/// <param name="size">The size.</param>
		/// <returns>The point for the size as explicit casting object.</returns>
		public static explicit operator UnitPoint(UnitSize size)
		{
			// The cast keeps the stored values, which are never negative, so a round trip through
			// UnitPoint loses nothing.
			return new UnitPoint((Point)size.AsMm, PageUnit.Mm);
		}

		/// <summary>
		/// Compares the specified sizes.
		/// </summary>
		/// <param name="size1">The first size.</param>
		/// <param name="size2">The second size.</param>
		/// <returns>True if <paramref name="size1" /> is not equal to <paramref name="size2" />.</returns>
		public static bool operator !=(UnitSize size1, UnitSize size2)
		{
			// Each extent may differ by up to 1e-12 mm and still count as equal. Equals uses exact
			// comparison instead.
			return (size1.AsMm.Width.IsEqualTo(size2.AsMm.Width, 1e-12) == false) || (size1.AsMm.Height.IsEqualTo(size2.AsMm.Height, 1e-12) == false);
		}
		#endregion
		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>The new value.</returns>
		public static UnitSize Parse(String str)
		{
			return Parse(str, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <param name="provider">The format provider informations.</param>
		/// <returns>The new value.</returns>
		public static UnitSize Parse(String str, IFormatProvider provider)
		{
			UnitSize result = Zero;

			if (provider == null)
			{
				provider = System.Globalization.CultureInfo.CurrentCulture;
			}

			// A null string throws here. Only the first 'x' is used, and the rest of the text
			// becomes the height.
			Int32 posSeperator = str.IndexOf(Seperator);
			if (posSeperator > 0)
			{
				result = new UnitSize(UnitValue.Parse(str.Substring(0, posSeperator), provider), UnitValue.Parse(str.Substring(posSeperator + 1, str.Length - posSeperator - 1), provider));
			}
			else if (str.Trim().Length > 0)
			{
				// Empty or whitespace-only text yields Zero. A leading 'x' or text with no 'x'
				// throws.
				throw new FormatException("Invalid format: " + str);
			}

			return result;
		}

		/// <summary>
		/// Gets the size as unit.
		/// </summary>
		/// <param name="unit">The unit.</param>
		/// <returns>The size.</returns>
		public Size AsUnit(PageUnit unit)
		{
			// Any unit other than Mm returns inches.
			return unit == PageUnit.Mm ? this.AsMm : this.AsInch;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object" /> to compare with the current <see cref="T:System.Object" />.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object" /> is equal to the current
		/// <see cref="T:System.Object" />; otherwise, false.
		/// </returns>
		public override Boolean Equals(Object obj)
		{
			return (obj is UnitSize) && (((UnitSize)obj).AsMm == this.AsMm);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object" />.
		/// </returns>
		public override Int32 GetHashCode()
		{
			return this.AsMm.GetHashCode();
		}

		/// <summary>
		/// Returns a <see cref="T:System.String" />.
		/// </summary>
		/// <param name="provider">An object that supplies culture-specific formatting information.</param>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents this instance.
		/// </returns>
		public String ToString(IFormatProvider provider)
		{
			if (provider == null)
			{
				provider = System.Globalization.CultureInfo.CurrentCulture;
			}

			// Output takes the form "W x H", which Parse splits at the first 'x'.
			return new System.Text.StringBuilder(this.Width.ToString(provider, true)).Append(" x ").Append(this.Height.ToString(provider, true)).ToString();
		}

		/// <summary>
		/// Returns a <see cref="T:System.String" />.
		/// </summary>
		/// <param name="digits">The digits after the comma.</param>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents this instance.
		/// </returns>
		public String ToString(Int32 digits)
		{
			return this.ToString(digits, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns a <see cref="T:System.String" />.
		/// </summary>
		/// <param name="digits">The digits after the comma.</param>
		/// <param name="provider">An object that supplies culture-specific formatting information.</param>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents this instance.
		/// </returns>
		public String ToString(Int32 digits, IFormatProvider provider)
		{
			if (provider == null)
			{
				provider = System.Globalization.CultureInfo.CurrentCulture;
			}

			return new System.Text.StringBuilder(this.Width.ToString(digits, provider)).Append(" x ").Append(this.Height.ToString(digits, provider)).ToString();
		}

		#region Invariant

		/// <summary>
		/// Returns a <see cref="T:System.String" />.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents this instance.
		/// </returns>
		public override String ToString()
		{
			return this.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Sets the unit from an invariant string.
		/// </summary>
		/// <param name="value">The string value.</param>
		public void ParseInvariantString(String value)
		{
			var size = UnitSize.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
			// Only this instance changes. On a copy, the assignment is lost.
			this.AsMm = size.AsMm;
		}
		/// <summary>
		/// Converts the current value to a string.
		/// </summary>
		/// <returns>The value as invariant string.</returns>
		public String ToInvariantString()
		{
			// This is the persisted form, read back by Parse with the invariant culture.
			return new System.Text.StringBuilder(50).Append(this.Width.ToInvariantString()).Append(" x ").Append(this.Height.ToInvariantString()).ToString();
		}

		#endregion
	}
}
