using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Metrology.Precision;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals
{
   /// <summary>
   /// UnitValue class.
   /// </summary>
   [Serializable]
   [EditorProperty( PresenterType = typeof(UnitValuePropertyViewModel) )]
   public struct UnitValue : ISerializableValue
   {
      #region Constants/Fields
      /// <summary>
      /// Millimetres per inch, the same factor the rectangle type uses.
      /// </summary>
      private const double FactorInchInMm = 25.4;

      /// <summary>Millimetres per inch.</summary>
      public const double MmPerInch = FactorInchInMm;

      /// <summary>The unit value zero.</summary>
      public static readonly UnitValue Zero = new UnitValue( 0.0, PageUnit.Mm );
      /// <summary>This is the UnitValue with 0mm.</summary>
      public static readonly UnitValue Empty = new UnitValue( 0.0, PageUnit.Mm );

      /// <summary>Unit 'mm'.</summary>
      public static readonly String MmString = PageUnit.Mm.ToString().ToLower();
      /// <summary>Unit 'inch'.</summary>
      public static readonly String InchString = PageUnit.Inch.ToString().ToLower();

      /// <summary>
      /// Raw backing value, stored as set. The DecimalPrecision getter clamps it, so setting 20
      /// reads back as 15.
      /// </summary>
      private static int _DecimalPrecision = 4;
      #endregion

      #region Constructor
      /// <summary>Create a new UnitValue.</summary>
      /// <param name="value">value in unit</param>
      /// <param name="unit">unit of parameter value.</param>
      /// <param name="roundValue">If true, the value is rounded to the decimal places of the display unit.</param>
      public UnitValue( Double value, PageUnit unit, Boolean roundValue = false )
      {
         // Rounding happens before the unit conversion and uses the places of DisplayUnit, not of
         // the unit argument. With DisplayUnit Mm (2 places), 1.23456 inch rounds to 1.23 and is
         // stored as 31.242 mm. Math.Round rounds midpoints to even.
         value = roundValue ? Math.Round( value, DecimalPlaces ) : value;
         if (unit == PageUnit.Inch)
         {
            // 2 inch is stored as 50.8 mm.
            AsMm = value * FactorInchInMm;
         }
         else
         {
            // Any unit other than Inch is taken as millimetres.
            AsMm = value;
         }
      }
      #endregion

      #region Static Attributes

      /// <summary>
      /// Get and set the display unit (inch or millimeter) for <see cref="UnitValue"/>.
      /// </summary>
      public static PageUnit DisplayUnit
      {
         // Static and shared by every value in the process. It changes how all values are
         // formatted and how unitless text is parsed.
         get; set;
      } = PageUnit.Mm;

      /// <summary>PrintAsMm</summary>
      public static Boolean PrintAsMm
      {
         get
         {
            // Only Mm prints in millimetres. Every other unit prints in inches.
            return DisplayUnit == PageUnit.Mm;
         }
      }

      /// <summary>The unit as string from PrintAsMm</summary>
      public static String DisplayUnitString
      {
         get
         {
            return PrintAsMm ? MmString : InchString;
         }
      }

      /// <summary>The number of fractional decimal places (from 0 to 15).</summary>
      public static Int32 DecimalPrecision
      {
         get
         {
            // Clamped to the 0 to 15 range that Math.Round accepts, so -3 reads as 0 and 20 reads
            // as 15.
            return Math.Min( 15, Math.Max( 0, _DecimalPrecision ) );
         }
         set
         {
            _DecimalPrecision = value;
         }
      }

      /// <summary>The number of fractional decimal places from the DisplayUnit.</summary>
      public static Int32 DecimalPlaces
      {
         get
         {
            // Depends only on DisplayUnit and is independent of DecimalPrecision.
            return GetDecimalPlacesFor( DisplayUnit );
         }
      }

      /// <summary>Default increment from the display unit. (mm: 0.5 inch: 0.25)</summary>
      public static Decimal Increment
      {
         get
         {
            return GetIncrementFor( DisplayUnit );
         }
      }
      #endregion

      #region Static Methods

      /// <summary>Get decimal places for unit.</summary>
      /// <param name="unit">page unit.</param>
      /// <returns>The number of fractional decimal places.</returns>
      public static Int32 GetDecimalPlacesFor( PageUnit unit )
      {
         // Millimetres get 2 places, and every other unit gets 3.
         return unit == PageUnit.Mm ? 2 : 3;
      }

      /// <summary>Default increment from the display unit. (mm: 0.5 inch: 0.25)</summary>
      /// <param name="unit">page unit.</param>
      /// <returns>Default increment from the display unit. (mm: 0.5 inch: 0.25)</returns>
      public static Decimal GetIncrementFor( PageUnit unit )
      {
         // Millimetres step by 0.5, and every other unit steps by 0.25.
         return unit == PageUnit.Mm ? 0.5m : 0.25m;
      }
      #endregion

      #region Properties
      /// <summary>Measurement in inch.</summary>
      [Browsable( false )]
      public Double AsInch
      {
         get
         {
            // 50.8 mm reads as 2 inch.
            return AsMm / FactorInchInMm;
         }
      }

      /// <summary>Measurement in mm.</summary>
      [Browsable( false )]
      public Double AsMm
      {
         // The only stored state. Every unit form and all the text output are derived from it.
         get;
         set;
      }
      #endregion

      #region Methods

      /// <summary>
      /// Get the value as unit
      /// </summary>
      /// <param name = "unit"></param>
      public Double AsUnit( PageUnit unit )
      {
         // AsMm as default
         return unit == PageUnit.Mm ? AsMm : AsInch;
      }

      /// <summary>
      /// Get the value as unit
      /// </summary>
      /// <returns>The <see cref="UnitValue"/> as <see cref="Double"/> in <see cref="DisplayUnit"/>.</returns>
      public Double AsDisplayUnit()
      {
         return AsUnit( DisplayUnit );
      }
      #endregion

      #region Static Methods ResolvableFromPropertyUnitConverter

      /// <summary>
      /// Parse a string with pattern: '12.456 mm'.
      /// </summary>
      /// <param name="str">Input String.</param>
      /// <returns>Returns <see cref="UnitValue"/> from starting str.</returns>
      public static UnitValue Parse( String str )
      {
         return Parse( str, CultureInfo.InvariantCulture );
      }

      /// <summary>
      /// Parse a string with pattern: '12.456 mm':
      /// </summary>
      /// <param name="str">Input String.</param>
      /// <param name="provider">IFormatProvider.</param>
      public static UnitValue Parse( String str, IFormatProvider provider )
      {
         // A null string throws here, and TryParse turns that into false.
         str = str.Trim();
         if (str.Length == 0)
         {
            // Blank or whitespace-only text parses as zero instead of failing.
            return Zero;
         }

         // The unit is taken to start at the first space or the first m or i in either case. In
         // "12.5mm" that is index 4.
         Int32 index = str.IndexOfAny( new[] { ' ', 'm', 'i', 'M', 'I' } );
         if (index < 0)
         {
            // A bare number is read in the current DisplayUnit. With DisplayUnit Inch, "2" becomes
            // 50.8 mm.
            return new UnitValue( Double.Parse( str, provider ), DisplayUnit );
         }

         // The provider decides the decimal separator. A malformed number throws FormatException.
         Double value = Double.Parse( str.Substring( 0, index ).TrimEnd(), provider );
         // Only the suffix "mm", in any case, means millimetres. Every other suffix is read as
         // inch, so "3 in" becomes 76.2 mm.
         PageUnit unit = String.Equals( str.Substring( index ).TrimStart(), "mm", StringComparison.OrdinalIgnoreCase ) ? PageUnit.Mm : PageUnit.Inch;

         // The parsed value is not rounded.
         return new UnitValue( value, unit );
      }

      /// <summary>
      /// Parses a floating point number.
      /// </summary>
      /// <param name="str">Input number.</param>
      /// <param name="value">Result when number is valid.</param>
      /// <returns>True when number is valid.</returns>
      public static Boolean TryParse( String str, out UnitValue value )
      {
         // Uses the invariant culture, so the decimal separator is a point.
         return TryParse( str, CultureInfo.InvariantCulture, out value );
      }

      /// <summary>
      /// Parses a floating point number.
      /// </summary>
      /// <param name="str">Input number.</param>
      /// <param name="value">Result when number is valid.</param>
      /// <param name="provider">IFormatProvider.</param>
      /// <returns>True when number is valid.</returns>
      public static Boolean TryParse( String str, IFormatProvider provider, out UnitValue value )
      {
         // Any exception from Parse, such as null or a bad number, gives false with value set to
         // Empty.
         try
         {
            value = Parse( str, provider );
            return true;
         }
         catch ( Exception )
         {
            value = UnitValue.Empty;
            return false;
         }
      }
      #endregion

      #region ObjectConvert

      /// <summary>
      /// Convert the <code>UnitValue</code> in display unit with number format (x.##).
      /// </summary>
      /// <param name="provider">IFormatProvider.</param>
      /// <param name="appendUnit">If true, append the unit at the end.</param>
      /// <returns>Converted unit value as string.</returns>
      public String ToString( IFormatProvider provider, Boolean appendUnit = true )
      {
         // Full double text in the display unit, with no rounding. 25.4 mm with DisplayUnit Inch
         // gives "1 inch".
         String result = AsDisplayUnit().ToString( provider );

         if (appendUnit)
         {
            result = new StringBuilder( result ).Append( ' ' ).Append( DisplayUnitString ).ToString();
         }

         return result;
      }

      /// <summary>
      /// Convert the <code>UnitValue</code> in display unit with number format (x.##).
      /// </summary>
      /// <param name="digits">Fractional decimal places.</param>
      /// <returns>Converted unit value as string with number format (x.##).</returns>
      public String ToString( Int32 digits )
      {
         return ToString( digits, CultureInfo.InvariantCulture );
      }

      /// <summary>
      /// Convert the <code>UnitValue</code> in display unit with number format (x.##).
      /// </summary>
      /// <param name="digits">Fractional decimal places.</param>
      /// <param name="provider">IFormatProvider.</param>
      /// <returns>Converted unit value as string with number format (x.##).</returns>
      public String ToString( Int32 digits, IFormatProvider provider )
      {
         return ToString( digits, true, provider );
      }

      /// <summary>
      /// Convert the <code>UnitValue</code> in display unit with number format (x.##).
      /// </summary>
      /// <param name="digits">Fractional decimal places.</param>
      /// <param name="appendUnit">Do we want to add the unit string to the value.</param>
      /// <param name="provider">IFormatProvider.</param>
      /// <returns>Converted unit value as string with number format (x.##).</returns>
      public String ToString( Int32 digits, Boolean appendUnit, IFormatProvider provider )
      {
         return this.ToString( digits, appendUnit, false, provider );
      }

      /// <summary>
      /// Convert the <code>UnitValue</code> in display unit with number format (x.##).
      /// </summary>
      /// <param name="digits">Fractional decimal places.</param>
      /// <param name="appendUnit">Do we want to add the unit string to the value.</param>
      /// <param name="trailingZeros">Set true, if you want to have an output with trailing zeros like N2 (1,00).</param>
      /// <param name="provider">IFormatProvider.</param>
      /// <returns>Converted unit value as string with number format (x.##).</returns>
      public String ToString( Int32 digits, Boolean appendUnit, Boolean trailingZeros, IFormatProvider provider )
      {
         return this.ToString( digits, appendUnit, trailingZeros, provider, false );
      }

      /// <summary>
      /// Convert the <code>UnitValue</code> in display unit with number format (x.##).
      /// </summary>
      /// <param name="digits">Fractional decimal places.</param>
      /// <param name="appendUnit">Do we want to add the unit string to the value.</param>
      /// <param name="trailingZeros">Set true, if you want to have an output with trailing zeros like N2 (1,00).</param>
      /// <param name="provider">IFormatProvider.</param>
      /// <param name="correctPrecision">If true, we will correct the given <paramref name="digits"/> by use of the <see cref="DecimalPrecisionProvider"/>.</param>
      /// <returns>Converted unit value as string with number format (x.##).</returns>
      public String ToString( Int32 digits, Boolean appendUnit, Boolean trailingZeros, IFormatProvider provider, Boolean correctPrecision )
      {
         // The clamp is needed because Math.Round throws for fewer than 0 or more than 15 digits.
         digits = Math.Min( 15, Math.Max( 0, digits ) );

         Double value = AsDisplayUnit();
         String unit = DisplayUnitString;

         Int32 usedDigits = digits;

         if (correctPrecision)
         {
            usedDigits = DecimalPrecisionProvider.GetPrecision( value, digits );
         }

         // The "N" format keeps trailing zeros and adds the provider's group separators. The other
         // branch drops them, so 1234.5 with 2 digits gives "1,234.50" or "1234.5" under the
         // invariant culture.
         String result = trailingZeros
            ? value.ToString( "N" + usedDigits.ToString( CultureInfo.InvariantCulture ), provider )
            : Math.Round( value, usedDigits ).ToString( provider );

         if (appendUnit)
         {
            // The capacity covers the number, one space and the unit name.
            result = new StringBuilder( result, result.Length + 1 + unit.Length ).Append( ' ' ).Append( unit ).ToString();
         }

         return result;
      }

      /// <summary>
      /// Compared this instance to a specified <code>UnitValue</code> object value and indicates whether this instance is
      /// less than, equal to, or greater than the specified object value.
      /// </summary>
      /// <param name="other">The other <code>UnitValue</code>.</param>
      public Int32 CompareTo( UnitValue other )
      {
         // Exact comparison, unlike the tolerant operators, so this can be non-zero while == is
         // true.
         return this.AsMm.CompareTo( other.AsMm );
      }

      #endregion

      #region Operators

      /// <summary>Unequality operator.</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static Boolean operator !=(UnitValue value1, UnitValue value2)
      {
         return !(value1 == value2);
      }

      /// <summary>Equality operator.</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static Boolean operator ==(UnitValue value1, UnitValue value2)
      {
         // Tolerant comparison of the millimetre values. The tolerance comes from
         // DoubleCompareExtensions.
         return DoubleCompareExtensions.IsEqualTo( value1.AsMm, value2.AsMm );
      }

      /// <summary>An addition operator.</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static UnitValue operator +(UnitValue value1, UnitValue value2)
      {
         // Arithmetic works in millimetres and never rounds, whatever the display unit is.
         return new UnitValue(value1.AsMm + value2.AsMm, PageUnit.Mm);
      }

      /// <summary>A subtraction operator</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static UnitValue operator -(UnitValue value1, UnitValue value2)
      {
         return new UnitValue(value1.AsMm - value2.AsMm, PageUnit.Mm);
      }

      /// <summary>A unarny operator.</summary>
      /// <param name="value">The UnitValue.</param>
      public static UnitValue operator -(UnitValue value)
      {
         return new UnitValue(-value.AsMm, PageUnit.Mm);
      }

      /// <summary>
      /// A division operator.
      /// </summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static Double operator /(UnitValue value1, UnitValue value2)
      {
         // The result is a plain ratio with no unit. A zero divisor yields infinity or NaN rather
         // than throwing.
         return value1.AsMm / value2.AsMm;
      }

      /// <summary>
      /// A division operator.
      /// </summary>
      /// <param name="value">The UnitValue.</param>
      /// <param name="scalar">The scalar.</param>
      public static UnitValue operator /(UnitValue value, Double scalar)
      {
         // A zero scalar yields infinity or NaN rather than throwing.
         return new UnitValue(value.AsMm / scalar, PageUnit.Mm);
      }

      /// <summary>A multiplication operator.</summary>
      /// <param name="value">The UnitValue.</param>
      /// <param name="scalar">The scalar.</param>
      public static UnitValue operator *(UnitValue value, Double scalar)
      {
         return new UnitValue(value.AsMm * scalar, PageUnit.Mm);
      }

      /// <summary>A multiplication operator.</summary>
      /// <param name="value">The UnitValue.</param>
      /// <param name="scalar">The scalar.</param>
      public static UnitValue operator *(Double scalar, UnitValue value)
      {
         return new UnitValue(value.AsMm * scalar, PageUnit.Mm);
      }

      /// <summary>Greater than operator.</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static Boolean operator >(UnitValue value1, UnitValue value2)
      {
         // The ordering operators use the same tolerance as ==, so values within it are neither
         // greater nor less.
         return DoubleCompareExtensions.IsGreaterThan( value1.AsMm, value2.AsMm );
      }

      /// <summary>Greater than or equal to operator.</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static Boolean operator >=(UnitValue value1, UnitValue value2)
      {
         return DoubleCompareExtensions.IsGreaterThanOrEqualTo( value1.AsMm, value2.AsMm );
      }

      /// <summary>Less than operator.</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static Boolean operator <(UnitValue value1, UnitValue value2)
      {
         return DoubleCompareExtensions.IsLessThan( value1.AsMm, value2.AsMm );
      }

      /// <summary>Less than or equal to operator.</summary>
      /// <param name="value1">The left UnitValue.</param>
      /// <param name="value2">The right UnitValue.</param>
      public static Boolean operator <=(UnitValue value1, UnitValue value2)
      {
         return DoubleCompareExtensions.IsLessThanOrEqualTo( value1.AsMm, value2.AsMm );
      }
      #endregion

      #region Object Overrides

      /// <summary>Compare UnitValue with Object in UnitValue.</summary>
      public override Boolean Equals(Object obj)
      {
         if (obj is UnitValue value)
         {
            return DoubleCompareExtensions.IsEqualTo( value.AsMm, AsMm );
         }

         return false;
      }

      /// <summary>Get Hashcode from UnitValue.</summary>
      public override Int32 GetHashCode()
      {
         return AsMm.GetHashCode();
      }

      /// <summary>Get unit value as string.</summary>
      public override String ToString()
      {
         // Formats in the display unit using the invariant culture and appends the unit.
         return ToString( CultureInfo.InvariantCulture );
      }
      #endregion

      #region ISerializableValue interface

      /// <summary>Reads the value from an invariant string.</summary>
      /// <param name="value">Invariant string.</param>
      public void ParseInvariantString( String value )
      {
         // Text without a unit is read in the current DisplayUnit, so only text with a unit gives
         // the same result under any display setting.
         AsMm = UnitValue.Parse( value, CultureInfo.InvariantCulture ).AsMm;
      }

      /// <summary>Writes the value as an invariant string in mm.</summary>
      public String ToInvariantString()
      {
         StringBuilder b = new StringBuilder( 20 ); // assumed average length

         // Always written in millimetres, independent of DisplayUnit, so reading it back does not
         // depend on the display setting.
         b.Append( AsMm.ToString( CultureInfo.InvariantCulture ) );
         b.Append( " " );
         b.Append( UnitValue.MmString );

         return b.ToString();
      }

      #endregion
   }
}
