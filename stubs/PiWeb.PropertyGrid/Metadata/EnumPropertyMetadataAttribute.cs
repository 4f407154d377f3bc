// Stand-in for the outside attribute Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.EnumPropertyMetadataAttribute:
// order, filter and texts of the choices of an enum editor; on an enum field it names the text of that value.
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public class EnumPropertyMetadataAttribute : PropertyMetadataAttribute
	{
		/// <summary>The text key of the enum value that carries the attribute.</summary>
		public string Name { get; set; }

		/// <summary>The choices in the order they are listed; the others follow in declaration order.</summary>
		public object[] Order { get; set; }

		/// <summary>The choices that are not offered.</summary>
		public object[] Filter { get; set; }

		/// <summary>Lists flag values one by one, each to switch on and off.</summary>
		public bool UseExtendedMode { get; set; }

		/// <summary>The text of a choice from the resources of <see cref="PropertyMetadataAttribute.ResourceType"/>; the key itself where no text is known.</summary>
		public virtual string Localize(string name)
		{
			return ResourceType != null && name != null ? ResourceHelper.Get(ResourceType, name) : name;
		}
	}
}
