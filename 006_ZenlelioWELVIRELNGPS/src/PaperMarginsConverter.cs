using System;
using System.ComponentModel;
using System.Globalization;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// Converts <see cref="PaperMargins"/> to and from their localized text form; in a property grid the four
	/// sides can be expanded and edited one by one.
	/// </summary>
	public class PaperMarginsConverter : ExpandableObjectConverter
	{
		/// <inheritdoc />
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		/// <inheritdoc />
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return value is string text ? PaperMargins.Parse(text) : base.ConvertFrom(context, culture, value);
		}

		/// <inheritdoc />
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is PaperMargins margins)
				return margins.ToString(UnitValue.DecimalPrecision);

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
