// Stand-in for the outside enum Zenlelio.WELVIREL.PiWeb.UI.Controls.TextTrimmingDirection: where a text that is too long is cut off.
namespace Zenlelio.WELVIREL.PiWeb.UI.Controls
{
	public enum TextTrimmingDirection
	{
		None,
		End
	}
}
