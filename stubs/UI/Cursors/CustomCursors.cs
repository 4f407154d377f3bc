// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.UI.Cursors.CustomCursors: the program's own mouse cursors;
// the stand-in has no cursor art and gives the nearest system cursors.
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.UI.Cursors
{
	public static class CustomCursors
	{
		/// <summary>The open hand shown while the view can be dragged.</summary>
		public static Cursor OpenHand => System.Windows.Input.Cursors.Hand;

		/// <summary>The closed hand shown while the view is dragged.</summary>
		public static Cursor ClosedHand => System.Windows.Input.Cursors.SizeAll;
	}
}
