// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.Common.Attributes.I18NNameAttribute: a display name whose text is looked
// up by key in the resources of a type (ResourceHelper); the key is the text where none exists.
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Attributes
{
	[AttributeUsage(AttributeTargets.All)]
	public class I18NNameAttribute : DisplayNameAttribute
	{
		public I18NNameAttribute(string propertyName, Type completeTypeName)
		{
			PropertyName = propertyName;
			CompleteTypeName = completeTypeName;
		}

		public string PropertyName { get; }

		public Type CompleteTypeName { get; }

		public override string DisplayName => ResourceHelper.Get(CompleteTypeName, PropertyName);
	}
}
