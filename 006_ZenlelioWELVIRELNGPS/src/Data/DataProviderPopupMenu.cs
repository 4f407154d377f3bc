/*
 * Windows Forms user control that owns a context menu strip and holds a DataProvider reference,
 * notifying subclasses through an overridable hook each time the provider is set.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using UserControl = System.Windows.Forms.UserControl;

// ReSharper disable once CheckNamespace

namespace Zenlelio.WELVIREL.NGPS.Data
{
	public class DataProviderPopupMenu : UserControl
	{
		#region Constructors

		public DataProviderPopupMenu()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Public properties

		/// <summary>
		/// Content serialization makes the designer write out the menu's items and settings rather
		/// than a reference to the strip.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] 
		public ContextMenuStrip Menu => _PopupMenu;

		[Browsable(false)]
		public DataProvider DataProvider
		{
			get => _DataProvider;
			set
			{
				_DataProvider = value;

				// Runs on every assignment, including null or the same value again.
				DataProviderChanged();
			}
		}

		#endregion Public properties

		#region Protected methods

		protected virtual void DataProviderChanged() { }

		#endregion Protected methods


		#region Private Methods

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._PopupMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.SuspendLayout();
			// 
			// _PopUpMenu
			// 
			this._PopupMenu.Name = "_ContextMenu";
			this._PopupMenu.RenderMode = ToolStripRenderMode.ManagerRenderMode;
			this._PopupMenu.Size = new System.Drawing.Size(153, 26);
			// 
			// DataProviderPopupMenu
			// 
			this.Name = "DataProviderPopupMenu";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Unsubscribe all references
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Drops the provider reference before base disposal without calling the change hook.
			_DataProvider = null;
			base.Dispose(disposing);
		}

		#endregion Private Methods

		#region Internals

		private ContextMenuStrip _PopupMenu;
		private System.ComponentModel.IContainer components;
		private DataProvider _DataProvider;

		#endregion Internals

	}
}
