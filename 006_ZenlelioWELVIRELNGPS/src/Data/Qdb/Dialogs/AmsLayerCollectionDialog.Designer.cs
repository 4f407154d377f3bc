namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
	partial class AmsLayerCollectionDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AmsLayerCollectionDialog));
			this._CreateButton = new System.Windows.Forms.Button();
			this._DeleteButton = new System.Windows.Forms.Button();
			this._CancelButton = new System.Windows.Forms.Button();
			this._OkButton = new System.Windows.Forms.Button();
			this._ListView = new System.Windows.Forms.ListView();
			this._ListViewColumn = new System.Windows.Forms.ColumnHeader();
			this._ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._CutToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
			this._CopyToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
			this._PasteToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this._DeleteToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
			this._RenameToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
			this._ListViewImageList = new System.Windows.Forms.ImageList(this.components);
			this._ListViewSelectionTimer = new System.Windows.Forms.Timer(this.components);
			this._ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this._ContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			//
			// _CreateButton
			//
			this._CreateButton.Image = Icons16.add_button;
			resources.ApplyResources(this._CreateButton, "_CreateButton");
			this._CreateButton.Name = "_CreateButton";
			this._CreateButton.UseVisualStyleBackColor = true;
			this._CreateButton.Click += CreateButton_Click;
			//
			// _DeleteButton
			//
			this._DeleteButton.Image = Icons16.delete;
			resources.ApplyResources(this._DeleteButton, "_DeleteButton");
			this._DeleteButton.Name = "_DeleteButton";
			this._DeleteButton.UseVisualStyleBackColor = true;
			this._DeleteButton.Click += DeleteButton_Click;
			//
			// _CancelButton
			//
			resources.ApplyResources(this._CancelButton, "_CancelButton");
			this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._CancelButton.Name = "_CancelButton";
			this._CancelButton.UseVisualStyleBackColor = true;
			//
			// _OkButton
			//
			resources.ApplyResources(this._OkButton, "_OkButton");
			this._OkButton.Name = "_OkButton";
			this._OkButton.UseVisualStyleBackColor = true;
			this._OkButton.Click += CommitButton_Click;
			//
			// _ListView
			//
			resources.ApplyResources(this._ListView, "_ListView");
			this._ListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this._ListViewColumn});
			this._ListView.ContextMenuStrip = this._ContextMenuStrip;
			this._ListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._ListView.LabelEdit = true;
			this._ListView.Name = "_ListView";
			this._ListView.SmallImageList = this._ListViewImageList;
			this._ListView.UseCompatibleStateImageBehavior = false;
			this._ListView.View = System.Windows.Forms.View.List;
			this._ListView.AfterLabelEdit += ListView_AfterLabelEdit;
			this._ListView.BeforeLabelEdit += ListView_BeforeLabelEdit;
			this._ListView.ItemSelectionChanged += ListView_ItemSelectionChanged;
			//
			// _ListViewColumn
			//
			resources.ApplyResources(this._ListViewColumn, "_ListViewColumn");
			//
			// _ContextMenuStrip
			//
			this._ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this._CutToolStripMenuItem, this._CopyToolStripMenuItem, this._PasteToolStripMenuItem, this.toolStripSeparator1, this._DeleteToolStripMenuItem, this._RenameToolStripMenuItem});
			this._ContextMenuStrip.Name = "_ContextMenuStrip";
			resources.ApplyResources(this._ContextMenuStrip, "_ContextMenuStrip");
			//
			// _CutToolStripMenuItem
			//
			this._CutToolStripMenuItem.Name = "_CutToolStripMenuItem";
			resources.ApplyResources(this._CutToolStripMenuItem, "_CutToolStripMenuItem");
			this._CutToolStripMenuItem.Click += CutToolStripMenuItem_Click;
			//
			// _CopyToolStripMenuItem
			//
			this._CopyToolStripMenuItem.Image = Icons16.clipboard_copy;
			this._CopyToolStripMenuItem.Name = "_CopyToolStripMenuItem";
			resources.ApplyResources(this._CopyToolStripMenuItem, "_CopyToolStripMenuItem");
			this._CopyToolStripMenuItem.Click += CopyToolStripMenuItem_Click;
			//
			// _PasteToolStripMenuItem
			//
			this._PasteToolStripMenuItem.Name = "_PasteToolStripMenuItem";
			resources.ApplyResources(this._PasteToolStripMenuItem, "_PasteToolStripMenuItem");
			this._PasteToolStripMenuItem.Click += PasteToolStripMenuItem_Click;
			//
			// toolStripSeparator1
			//
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			//
			// _DeleteToolStripMenuItem
			//
			this._DeleteToolStripMenuItem.Image = Icons16.delete;
			this._DeleteToolStripMenuItem.Name = "_DeleteToolStripMenuItem";
			resources.ApplyResources(this._DeleteToolStripMenuItem, "_DeleteToolStripMenuItem");
			this._DeleteToolStripMenuItem.Click += DeleteToolStripMenuItem_Click;
			//
			// _RenameToolStripMenuItem
			//
			this._RenameToolStripMenuItem.Image = Icons16.rename;
			this._RenameToolStripMenuItem.Name = "_RenameToolStripMenuItem";
			resources.ApplyResources(this._RenameToolStripMenuItem, "_RenameToolStripMenuItem");
			this._RenameToolStripMenuItem.Click += RenameToolStripMenuItem_Click;
			//
			// _ListViewImageList
			//
			this._ListViewImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this._ListViewImageList, "_ListViewImageList");
			this._ListViewImageList.TransparentColor = System.Drawing.Color.Transparent;
			//
			// _ListViewSelectionTimer
			//
			this._ListViewSelectionTimer.Tick += ListViewSelectionTimer_Tick;
			//
			// AmsLayerCollectionDialog
			//
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._CancelButton;
			this.Controls.Add(this._DeleteButton);
			this.Controls.Add(this._OkButton);
			this.Controls.Add(this._CancelButton);
			this.Controls.Add(this._ListView);
			this.Controls.Add(this._CreateButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AmsLayerCollectionDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this._ContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Button _CreateButton;
		private System.Windows.Forms.Button _DeleteButton;
		private System.Windows.Forms.ListView _ListView;
		private System.Windows.Forms.Button _CancelButton;
		private System.Windows.Forms.Button _OkButton;
		private System.Windows.Forms.ImageList _ListViewImageList;
		private System.Windows.Forms.Timer _ListViewSelectionTimer;
		private System.Windows.Forms.ContextMenuStrip _ContextMenuStrip;
		private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _CutToolStripMenuItem;
		private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _CopyToolStripMenuItem;
		private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _PasteToolStripMenuItem;
		private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _DeleteToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _RenameToolStripMenuItem;
		private System.Windows.Forms.ColumnHeader _ListViewColumn;
	}
}
