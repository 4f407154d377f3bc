// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.Common.Attributes.I18NCategoryAttribute: a property category whose text is looked
// up by key in the resources of a type (ResourceHelper); the key is the text where none exists.
using System;
using System.ComponentModel;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Attributes
{
	[AttributeUsage(AttributeTargets.All)]
	public class I18NCategoryAttribute : CategoryAttribute
	{
		public I18NCategoryAttribute()
		{
		}

		public I18NCategoryAttribute(string category)
			: base(category)
		{
			PropertyName = category;
		}

		public I18NCategoryAttribute(string propertyName, Type completeTypeName)
			: base(propertyName)
		{
			PropertyName = propertyName;
			CompleteTypeName = completeTypeName;
		}

		public string PropertyName { get; }

		public Type CompleteTypeName { get; }

		public string InvariantCategory => CompleteTypeName != null ? ResourceHelper.GetInvariant(CompleteTypeName, PropertyName) : Category;

		protected override string GetLocalizedString(string value)
		{
			return CompleteTypeName != null ? ResourceHelper.Get(CompleteTypeName, value) : base.GetLocalizedString(value);
		}

		public static string GetInvariantCategory(Type type)
		{
			return type?.GetCustomAttribute<I18NCategoryAttribute>(true)?.InvariantCategory;
		}
	}
}
