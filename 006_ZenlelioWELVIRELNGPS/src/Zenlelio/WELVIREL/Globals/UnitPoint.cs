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
	/// Stores both coordinates in millimetres only; inch values are converted on construction and
	/// converted back on read.
	/// </summary>
	[EditorProperty(PresenterType = typeof(UnitPointPropertyViewModel))]
	public struct UnitPoint : ISerializableValue
	{
		#region Members
		/// <summary>
		/// There are exactly 25.4 mm in one inch, so 2 in becomes 50.8 mm and 25.4 mm reads back as
		/// 1 in.
		/// </summary>
		private const Double FactorInchInMm = 25.4;

		/// <summary>
		/// Millimetres per WPF device independent pixel (1/96 inch).
		/// </summary>
		public const Double MmPerPixel = FactorInchInMm / 96.0;

		/// <summary>
		/// Empty and Zero hold the same value, so no comparison can tell them apart.
		/// </summary>
		public static readonly UnitPoint Empty = new UnitPoint(0, 0, PageUnit.Mm);
		public static readonly UnitPoint Zero = new UnitPoint(0, 0, PageUnit.Mm);
		#endregion

		#region Constants
		private const Char Seperator = ';';
		#endregion

		#region Properties
		[Browsable(false)]
		public Point AsInch
		{
			get
			{
				// This is derived from the millimetre value on every read. For example, (50.8,
				// 25.4) mm reads as (2, 1) in.
				return new Point(this.AsMm.X / FactorInchInMm, this.AsMm.Y / FactorInchInMm);
			}

		}

		[Browsable(false)]
		public Point AsMm { get; private set; }


		[I18NDescription("X", typeof(UnitPoint))]
		public UnitValue X
		{
			get
			{
				// The coordinate is handed out in millimetres. The trailing false is passed
				// through to UnitValue as it stands.
				return new UnitValue(this.AsMm.X, PageUnit.Mm, false);
			}
		}

		[I18NDescription("Y", typeof(UnitPoint))]
		public UnitValue Y
		{
			get
			{
				return new UnitValue(this.AsMm.Y, PageUnit.Mm, false);
			}
		}
		#endregion
		/// <summary>
		/// Initializes a new instance of the <see cref="UnitPoint"/> structure.
		/// </summary>
		/// <param name="x">The x it is in mm.</param>
		/// <param name="y">The y it is in mm.</param>
		public UnitPoint(UnitValue x, UnitValue y)
			: this(x.AsMm, y.AsMm, PageUnit.Mm)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitPoint" /> structure.
		/// </summary>
		/// <param name="value">The point.</param>
		/// <param name="unit">The point unit.</param>
		public UnitPoint(Point value, PageUnit unit = PageUnit.Mm)
			: this(value.X, value.Y, unit)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitPoint" /> structure.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="unit">The point unit.</param>
		public UnitPoint(Vector value, PageUnit unit = PageUnit.Mm)
			: this(value.X, value.Y, unit)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitPoint"/> structure.
		/// </summary>
		/// <param name="x">The x value.</param>
		/// <param name="y">The y value.</param>
		/// <param name="unit">The unit of the values.</param>
		public UnitPoint(Double x, Double y, PageUnit unit = PageUnit.Mm)
			: this()
		{
			// Any unit other than Inch is taken as millimetres, with no conversion.
			if (unit == PageUnit.Inch)
			{
				x *= FactorInchInMm;
				y *= FactorInchInMm;
			}

			// Unlike UnitSize, negative coordinates are kept, because a point may lie left of or
			// above the origin.
			this.AsMm = new Point(x, y);
		}

		#region External Operators

		/// <summary>
		/// Summarizes the specified values.
		/// </summary>
		/// <param name="value1">The first value.</param>
		/// <param name="value2">The second value.</param>
		/// <returns>The result.</returns>
		public static UnitPoint operator +(UnitPoint value1, UnitPoint value2)
		{
			return new UnitPoint(new Point(value1.AsMm.X + value2.AsMm.X, value1.AsMm.Y + value2.AsMm.Y), PageUnit.Mm);
		}

		/// <summary>
		/// Summarizes the specified values.
		/// </summary>
		/// <param name="value">The point.</param>
		/// <param name="size">The size.</param>
		/// <returns>The result.</returns>
		public static UnitPoint operator +(UnitPoint value, UnitSize size)
		{
			return new UnitPoint(new Point(value.AsMm.X + size.AsMm.Width, value.AsMm.Y + size.AsMm.Height), PageUnit.Mm);
		}

		/// <summary>
		/// Divides the specified point by a scalar.
		/// </summary>
		/// <param name="value">The point.</param>
		/// <param name="scalar">The scalar value.</param>
		/// <returns>The result.</returns>
		public static UnitPoint operator /(UnitPoint value, Double scalar)
		{
			// Dividing by zero does not throw. It follows Double rules and yields infinity, or NaN
			// for a zero coordinate.
			return new UnitPoint(new Point(value.AsMm.X / scalar, value.AsMm.Y / scalar), PageUnit.Mm);
		}

		/// <summary>
		/// Compares the specified points.
		/// </summary>
		/// <param name="value1">The first point.</param>
		/// <param name="value2">The second point.</param>
		/// <returns>True if <paramref name="value1" /> is equal to <paramref name="value2" />.</returns>
		public static bool operator ==(UnitPoint value1, UnitPoint value2)
		{
			// Defined through != so that both operators share the same 1e-12 tolerance.
			return !(value1 != value2);
		}

		/// <summary>
		/// Casts the point to an unit size explicitly.
		/// </summary>
		/// <param name="pt">The point.</param>
		/// <returns>The size for the point as explicit casting object.</returns>
		public static explicit operator UnitSize(UnitPoint pt)
		{
			// The coordinates become width and height. UnitSize clamps negatives to 0, so (-5, 3)
			// becomes 0 x 3.
			return new UnitSize(pt.AsMm.X, pt.AsMm.Y, PageUnit.Mm);
		}

		/// <summary>
		/// Compares the specified points.
		/// </summary>
		/// <param name="value1">The first point.</param>
		/// <param name="value2">The second point.</param>
		/// <returns>True if <paramref name="value1" /> is not equal to <paramref name="value2" />.</returns>
		public static bool operator !=(UnitPoint value1, UnitPoint value2)
		{
			// Each axis may differ by up to 1e-12 mm and still count as equal. Equals and
			// GetHashCode compare exactly instead, so == and Equals can disagree for nearly equal
			// points.
			return (value1.AsMm.X.IsEqualTo(value2.AsMm.X, 1e-12) == false) || (value1.AsMm.Y.IsEqualTo(value2.AsMm.Y, 1e-12) == false);
		}

		/// <summary>
		/// Multiplies the specified point with a scalar.
		/// </summary>
		/// <param name="value">The point.</param>
		/// <param name="scalar">The scalar value.</param>
		/// <returns>The result.</returns>
		public static UnitPoint operator *(UnitPoint value, Double scalar)
		{
			return new UnitPoint(new Point(value.AsMm.X * scalar, value.AsMm.Y * scalar), PageUnit.Mm);
		}

		/// <summary>
		/// Subtracts the specified points.
		/// </summary>
		/// <param name="value1">The first value.</param>
		/// <param name="value2">The second value.</param>
		/// <returns>The result.</returns>
		public static UnitPoint operator -(UnitPoint value1, UnitPoint value2)
		{
			return new UnitPoint(new Point(value1.AsMm.X - value2.AsMm.X, value1.AsMm.Y - value2.AsMm.Y), PageUnit.Mm);
		}

		/// <summary>
		/// Subtracts the specified point with a size.
		/// </summary>
		/// <param name="value">The point.</param>
		/// <param name="size">The size.</param>
		/// <returns>The result.</returns>
		public static UnitPoint operator -(UnitPoint value, UnitSize size)
		{
			return new UnitPoint(new Point(value.AsMm.X - size.AsMm.Width, value.AsMm.Y - size.AsMm.Height), PageUnit.Mm);
		}

		/// <summary>
		/// Negates the specified point.
		/// </summary>
		/// <param name="value">The point.</param>
		/// <returns>The result.</returns>
		public static UnitPoint operator -(UnitPoint value)
		{
			return new UnitPoint(new Point(-value.AsMm.X, -value.AsMm.Y), PageUnit.Mm);
		}
		#endregion
		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>The new value.</returns>
		public static UnitPoint Parse(String str)
		{
			// Uses the invariant culture, which makes it the counterpart of ToString() and
			// ToInvariantString().
			return Parse(str, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Parses the specified string.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <param name="provider">The format provider informations.</param>
		/// <returns>The new value.</returns>
		public static UnitPoint Parse(String str, IFormatProvider provider)
		{
			UnitPoint result = Zero;

			// A null provider falls back to the current culture, not the invariant one.
			if (provider == null)
			{
				provider = System.Globalization.CultureInfo.CurrentCulture;
			}

			// Only the first ';' splits the text. Everything after it, including any further ';',
			// goes to the Y part. A null string throws before this check.
			Int32 posSeperator = str.IndexOf(Seperator);
			// A separator at index 0 means an empty X part. It is rejected through the branch
			// below, just like text with no separator.
			if (posSeperator > 0)
			{
				result = new UnitPoint(UnitValue.Parse(str.Substring(0, posSeperator), provider), UnitValue.Parse(str.Substring(posSeperator + 1, str.Length - posSeperator - 1), provider));
			}
			else if (str.Trim().Length > 0)
			{
				// Empty or whitespace-only text is not an error and yields Zero. Any other text
				// without a usable ';' throws.
				throw new FormatException("Invalid format: " + str);
			}

			return result;
		}

		/// <summary>
		/// Gets the point as unit.
		/// </summary>
		/// <param name="unit">The unit.</param>
		/// <returns>The point.</returns>
		public Point AsUnit(PageUnit unit)
		{
			// Any unit other than Mm returns inches.
			return unit == PageUnit.Mm ? this.AsMm : this.AsInch;
		}

		/// <summary>
		/// Returns the distance between this and the other point
		/// </summary>
		/// <param name="other">The other point.</param>
		/// <returns>The distance between this and the other point.</returns>
		public UnitValue DistanceTo(UnitPoint other)
		{
			var distanceX = this.AsMm.X - other.AsMm.X;
			var distanceY = this.AsMm.Y - other.AsMm.Y;
			// This is the Euclidean distance in millimetres. For example, (0,0) to (3,4) gives 25,
			// so the result is 5 mm.
			Double squaredLength = distanceX * distanceX + distanceY * distanceY;

			return new UnitValue(Math.Sqrt(squaredLength), PageUnit.Mm, false);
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
			// This is an exact comparison with no tolerance, so it agrees with GetHashCode but not
			// always with ==.
			return (obj is UnitPoint) && (((UnitPoint)obj).AsMm == this.AsMm);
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

			// Output takes the form "X; Y" using UnitValue formatting. Parse splits this at ';'
			// and passes the remainder, including its leading space, to UnitValue.Parse.
			return new System.Text.StringBuilder(this.X.ToString(provider, true)).Append("; ").Append(this.Y.ToString(provider, true)).ToString();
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
			// Unlike ToString(IFormatProvider), a null provider cannot reach here, so the digit
			// count is always formatted with the invariant culture.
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

			return new System.Text.StringBuilder(this.X.ToString(digits, provider)).Append("; ").Append(this.Y.ToString(digits, provider)).ToString();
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
			// The struct is changed in place. Calling this on a copy, such as a value read from a
			// property, leaves the original unchanged.
			var size = UnitPoint.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
			this.AsMm = size.AsMm;
		}

		/// <summary>
		/// Converts the current value to a string.
		/// </summary>
		/// <returns>The value as invariant string.</returns>
		public String ToInvariantString()
		{
			// This is the persisted form. It keeps the "; " layout so that Parse with the
			// invariant culture can read it back.
			return new System.Text.StringBuilder(50).Append(this.X.ToInvariantString()).Append("; ").Append(this.Y.ToInvariantString()).ToString();
		}

		#endregion
	}
}
