using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Provides the converter for unit values.
	/// </summary>
	public class UnitValueConverter : TypeConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
		/// </summary>
		/// <param name="context">An System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
		/// <param name="sourceType">A System.Type that represents the type you want to convert from.</param>
		/// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
		public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Text is the only source type added here. Everything else is left to the base
			// converter.
			return (sourceType == typeof(String)) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">A System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
		/// <param name="culture">The System.Globalization.CultureInfo to use as the current culture.</param>
		/// <param name="value">The System.Object to convert.</param>
		/// <returns>An System.Object that represents the converted value.</returns>
		public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
		{
			// The culture is passed to UnitValue.Parse as given, even when it is null. Non-string
			// input goes to the base converter, which throws for types it cannot convert.
			return value is String ? UnitValue.Parse(value.ToString(), culture) : base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">A System.ComponentModel.ITypeDescriptorContext that provides a format context.</param>
		/// <param name="culture">A System.Globalization.CultureInfo. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The System.Object to convert.</param>
		/// <param name="destinationType">The System.Type to convert the value parameter to.</param>
		/// <returns>An System.Object that represents the converted value.</returns>
		public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
		{
			if (destinationType == typeof(String))
			{
				if (value is UnitValue)
				{
					// Formats with UnitValue.DecimalPrecision digits rather than the full stored
					// precision.
					return ((UnitValue)value).ToString(UnitValue.DecimalPrecision, culture);
				}

				var strValue = value as String;

				if (strValue != null)
				{
					// A string is normalised by parsing it with the single-argument
					// UnitValue.Parse, then re-formatting it with the given culture and
					// UnitValue.DecimalPrecision.
					return UnitValue.Parse(strValue).ToString(UnitValue.DecimalPrecision, culture);
				}
			}

			// Reached for any non-string target, and for values that are neither UnitValue nor
			// string.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
