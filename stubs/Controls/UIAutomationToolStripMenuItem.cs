// Stand-in for the outside class Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem: a menu item that UI
// automation can find by its name (its accessible name follows its text).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public class UIAutomationToolStripMenuItem : ToolStripMenuItem
	{
		public UIAutomationToolStripMenuItem()
		{
		}

		public UIAutomationToolStripMenuItem(string text) : base(text)
		{
		}

		public UIAutomationToolStripMenuItem(string text, Image image, EventHandler onClick) : base(text, image, onClick)
		{
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			AccessibleName = Text;
		}
	}
}
