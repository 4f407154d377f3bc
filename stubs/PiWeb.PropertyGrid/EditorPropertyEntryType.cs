// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.PropertyGrid.EditorPropertyEntryType: how the property grid
// lays out the entry of a property.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid
{
	public enum EditorPropertyEntryType
	{
		Default,
		None,
		Root,
		Head,
		Property,
		Properties,
		Presenter,
		Content,
		Custom,
		Group,
		GroupProperty,
		AutoCollapsed,
		Expand,
		Flattened,
		Object,
		Single,
		SingleLine,
		Multiline,
		NoValue,
		Button,
		EditWithPopup
	}
}
