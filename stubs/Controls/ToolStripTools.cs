// Stand-in for the outside class Zenlelio.WELVIREL.Controls.ToolStripTools: helpers for tool strips and menus.
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public static class ToolStripTools
	{
		/// <summary>
		/// Shows only the separators that stand between visible items: none at the start or the end, and never two in a row.
		/// </summary>
		public static void PolishSeparators(ToolStrip toolStrip)
		{
			if (toolStrip == null)
				return;

			ToolStripSeparator pending = null;
			var anyItemBefore = false;
			foreach (ToolStripItem item in toolStrip.Items)
			{
				if (item is ToolStripSeparator separator)
				{
					separator.Visible = false;
					if (anyItemBefore && pending == null)
						pending = separator;
					continue;
				}

				if (!item.Available)
					continue;

				if (pending != null)
				{
					pending.Visible = true;
					pending = null;
				}

				anyItemBefore = true;
			}
		}
	}
}
