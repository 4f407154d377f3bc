// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.CommitBehavior: when a text editor
// writes its text to the property.
namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata
{
	public enum CommitBehavior
	{
		OnLostFocus,
		OnEachModification,
		OnFocusLost = OnLostFocus,
		OnEveryInput = OnEachModification
	}
}
