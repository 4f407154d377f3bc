// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.Common.Attributes.I18NTooltipAttribute: a tooltip whose text is looked
// up by key in the resources of a type (ResourceHelper); the key is the text where none exists.
using System;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Attributes
{
	[AttributeUsage(AttributeTargets.All)]
	public class I18NTooltipAttribute : Attribute
	{
		public I18NTooltipAttribute(string propertyName, Type completeTypeName)
		{
			PropertyName = propertyName;
			CompleteTypeName = completeTypeName;
		}

		public string PropertyName { get; }

		public Type CompleteTypeName { get; }

		public string Tooltip => ResourceHelper.Get(CompleteTypeName, PropertyName);

		/// <summary>
		/// Returns the localized tooltip of <paramref name="type"/>, or <see langword="null"/> where it has none.
		/// </summary>
		public static string GetTooltip(Type type)
		{
			return type?.GetCustomAttribute<I18NTooltipAttribute>(true)?.Tooltip;
		}
	}
}
