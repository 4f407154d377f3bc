// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.Common.Attributes.I18NDescriptionAttribute: a description whose text is looked
// up by key in the resources of a type (ResourceHelper); the key is the text where none exists.
using System;
using System.ComponentModel;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Attributes
{
	[AttributeUsage(AttributeTargets.All)]
	public class I18NDescriptionAttribute : DescriptionAttribute
	{
		public I18NDescriptionAttribute(string propertyName, Type completeTypeName)
		{
			PropertyName = propertyName;
			CompleteTypeName = completeTypeName;
		}

		public string PropertyName { get; }

		public Type CompleteTypeName { get; }

		public override string Description => ResourceHelper.Get(CompleteTypeName, PropertyName);

		public string InvariantDescription => ResourceHelper.GetInvariant(CompleteTypeName, PropertyName);

		/// <summary>
		/// Returns the localized description of <paramref name="type"/>, or its name where it has none.
		/// </summary>
		public static string GetDescription(Type type)
		{
			return type?.GetCustomAttribute<I18NDescriptionAttribute>(true)?.Description ?? type?.Name;
		}

		public static string GetInvariantDescription(Type type)
		{
			return type?.GetCustomAttribute<I18NDescriptionAttribute>(true)?.InvariantDescription ?? type?.Name;
		}
	}
}
