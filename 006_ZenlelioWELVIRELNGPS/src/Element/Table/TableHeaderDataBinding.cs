using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.Table
{
	/// <summary>
	/// What the header of a table is bound to: nothing of its own, or the properties of the entries
	/// listed in the table.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(LocalizableEnumConverter))]
	[EnumPropertyMetadata(ResourceType = typeof(TableHeaderDataBinding))]
	public enum TableHeaderDataBinding
	{
		None,
		PropertyBinding,
	}
}
