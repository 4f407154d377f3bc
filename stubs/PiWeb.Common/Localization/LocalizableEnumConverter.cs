// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Localization.LocalizableEnumConverter: shows enum values
// by their localized texts (ResourceHelper, keyed by the member name in the enum's own resources) and reads them back.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Localization
{
	public class LocalizableEnumConverter : EnumConverter
	{
		private readonly Type _EnumType;

		public LocalizableEnumConverter(Type type)
			: base(type)
		{
			_EnumType = type;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value != null && _EnumType.IsInstanceOfType(value))
			{
				var name = System.Enum.GetName(_EnumType, value);
				if (name != null)
					return ResourceHelper.Get(_EnumType, name);

				// A combination of flags is shown as its localized parts.
				return string.Join(", ", value.ToString().Split(',').Select(part => ResourceHelper.Get(_EnumType, part.Trim())));
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string text)
			{
				foreach (var name in System.Enum.GetNames(_EnumType))
				{
					if (string.Equals(ResourceHelper.Get(_EnumType, name), text, StringComparison.CurrentCulture))
						return System.Enum.Parse(_EnumType, name);
				}
			}

			return base.ConvertFrom(context, culture, value);
		}
	}
}
