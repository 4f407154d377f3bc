/*
 * Context menu for selected line elements that reuses the items of a label popup menu. Whenever
 * the edited objects change, it initialises that menu with the text labels of all selected lines.
 */
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
	public class LineLabelPopupMenu : Controls.PopupMenu
	{
		private readonly LabelPopupMenu _LabelPopupMenu;

		public LineLabelPopupMenu()
		{
			this._LabelPopupMenu = new LabelPopupMenu();
			this.MenuItems = this._LabelPopupMenu.MenuItems;
			this.Name = ResourceHelper.Get<LineLabelPopupMenu>( "LineLabelPopupMenu.Menu.Text" );
		}

		private LineElement Line => (LineElement)this.EditObject;

		private LineElement[] Lines
		{
			get
			{
				LineElement[] lines = new LineElement[this.EditObjects.Length];
				// Copies the edited objects into a typed array; an element that is not a
				// LineElement makes the copy throw.
				System.Array.Copy( this.EditObjects, lines, this.EditObjects.Length );
				return lines;
			}
		}

		private LabelElement[] Labels => this.Lines.Select( l => l.Text ).ToArray();

		protected override void EditObjectsChanged()
		{
			base.EditObjectsChanged();

			if ( this.Line != null )
			{
				// Runs only when there is a primary edited line; the labels of every selected line
				// are passed.
				this._LabelPopupMenu.Initialize( this.OwnerForm, UnitPoint.Zero, this.Labels );
			}
		}
	}
}
