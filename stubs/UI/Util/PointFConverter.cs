// Stand-in for the outside classes Zenlelio.WELVIREL.PiWeb.UI.Util.PointFConverter and RectangleFConverter: type
// converters between System.Drawing.PointF / RectangleF and their text form ("x; y", "x; y; width; height").
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util
{
	public class PointFConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (!(value is string text))
				return base.ConvertFrom(context, culture, value);

			var values = FloatListFormat.Parse(text, culture, 2);
			return new PointF(values[0], values[1]);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is PointF point)
				return FloatListFormat.Format(culture, point.X, point.Y);

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	public class RectangleFConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (!(value is string text))
				return base.ConvertFrom(context, culture, value);

			var values = FloatListFormat.Parse(text, culture, 4);
			return new RectangleF(values[0], values[1], values[2], values[3]);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is RectangleF rect)
				return FloatListFormat.Format(culture, rect.X, rect.Y, rect.Width, rect.Height);

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>Numbers separated by the list separator of the culture.</summary>
	internal static class FloatListFormat
	{
		public static string Format(CultureInfo culture, params float[] values)
		{
			culture = culture ?? CultureInfo.CurrentCulture;
			return string.Join(culture.TextInfo.ListSeparator + " ", values.Select(v => v.ToString("R", culture)));
		}

		public static float[] Parse(string text, CultureInfo culture, int count)
		{
			culture = culture ?? CultureInfo.CurrentCulture;
			var parts = text.Split(new[] { culture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != count)
				throw new FormatException($"\"{text}\" does not hold {count} numbers.");

			return parts.Select(p => float.Parse(p.Trim(), NumberStyles.Float, culture)).ToArray();
		}
	}
}
