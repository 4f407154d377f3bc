// Stand-in for the outside class Zenlelio.WELVIREL.Controls.PopupControlContainer: a borderless panel that can be
// shown above its parent like a drop-down.
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Controls
{
	public class PopupControlContainer : Panel
	{
		public PopupControlContainer()
		{
			BorderStyle = BorderStyle.FixedSingle;
		}

		/// <summary>True to show the popup above the other controls of its parent.</summary>
		public bool TopLevel
		{
			get => _TopLevel;
			set
			{
				_TopLevel = value;
				if (value)
					BringToFront();
			}
		}

		private bool _TopLevel;

		/// <summary>Shows the popup with its top left corner at the location on the screen.</summary>
		public void ShowPopup(System.Drawing.Point screenLocation)
		{
			Location = Parent != null ? Parent.PointToClient(screenLocation) : screenLocation;
			Visible = true;
			BringToFront();
		}

		public void HidePopup()
		{
			Visible = false;
		}

		protected override void OnVisibleChanged(System.EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && _TopLevel)
				BringToFront();
		}
	}
}
