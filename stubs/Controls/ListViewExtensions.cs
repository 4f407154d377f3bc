// Stand-in for the outside class Zenlelio.WELVIREL.Controls.ListViewExtensions: list view helpers.
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public static class ListViewExtensions
	{
		/// <summary>
		/// Turns on the extended list view styles; the stand-in sets the one Windows Forms exposes, full row selection.
		/// </summary>
		public static void EnableExtendedStyles(this ListView listView)
		{
			if (listView != null)
				listView.FullRowSelect = true;
		}
	}
}
