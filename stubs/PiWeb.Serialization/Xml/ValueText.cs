// Part of the serialization stand-in: culture independent text of single values that have no own Write/Read method.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	internal static class ValueText
	{
		public static string Format(object value)
		{
			switch (value)
			{
				case null:
					return string.Empty;
				case Enum enumValue:
					return enumValue.ToString();
				case IFormattable formattable:
					return formattable.ToString(null, CultureInfo.InvariantCulture);
				default:
					return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
			}
		}

		public static object Parse(Type type, string text)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsEnum)
				return Enum.Parse(target, text.Trim(), true);

			return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
		}
	}
}
