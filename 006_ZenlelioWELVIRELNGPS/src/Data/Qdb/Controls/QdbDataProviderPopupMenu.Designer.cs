namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{
    partial class QdbDataProviderPopupMenu
    {
        private System.ComponentModel.IContainer components;
        private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _UsePredefinedConnectionParentBarItem;
        private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _ConnectionBarItem;

        private System.Windows.Forms.OpenFileDialog _OpenFileDialog;
        private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _EditDatabaseConnectionsMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _ChangeLoginCredentialsToolStripMenuItem;
        private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _RefreshDataProviderToolStripMenuItem;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QdbDataProviderPopupMenu));
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this._OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this._ConnectionBarItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
            this._RefreshDataProviderToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
            this._ChangeLoginCredentialsToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
            this._EditDatabaseConnectionsMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
            this._UsePredefinedConnectionParentBarItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
            var toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.SuspendLayout();
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // _UsePredefinedConnectionParentBarItem
            // 
            this._UsePredefinedConnectionParentBarItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._EditDatabaseConnectionsMenuItem});
            this._UsePredefinedConnectionParentBarItem.Name = "_UsePredefinedConnectionParentBarItem";
            resources.ApplyResources(this._UsePredefinedConnectionParentBarItem, "_UsePredefinedConnectionParentBarItem");
            // 
            // _EditDatabaseConnectionsMenuItem
            // 
            this._EditDatabaseConnectionsMenuItem.Name = "_EditDatabaseConnectionsMenuItem";
            resources.ApplyResources(this._EditDatabaseConnectionsMenuItem, "_EditDatabaseConnectionsMenuItem");
            this._EditDatabaseConnectionsMenuItem.Click += this.EditDatabaseConnectionsMenuItem_Click;
            // 
            // _OpenFileDialog
            // 
            this._OpenFileDialog.CheckFileExists = false;
            this._OpenFileDialog.DefaultExt = "dfm";
            resources.ApplyResources(this._OpenFileDialog, "_OpenFileDialog");
            // 
            // _ConnectionBarItem
            // 
            this._ConnectionBarItem.Name = "_ConnectionBarItem";
            resources.ApplyResources(this._ConnectionBarItem, "_ConnectionBarItem");
            this._ConnectionBarItem.Click += this.ConnectionBarItem_Click;
            // 
            // _RefreshDataProviderToolStripMenuItem
            // 
            this._RefreshDataProviderToolStripMenuItem.Image = global::Icons16.server_update;
            this._RefreshDataProviderToolStripMenuItem.Name = "_RefreshDataProviderToolStripMenuItem";
            resources.ApplyResources(this._RefreshDataProviderToolStripMenuItem, "_RefreshDataProviderToolStripMenuItem");
            this._RefreshDataProviderToolStripMenuItem.Click += this.RefreshDataProviderButton_Click;
            // 
            // _ChangeLoginCredentialsToolStripMenuItem
            // 
            this._ChangeLoginCredentialsToolStripMenuItem.Image = global::Icons16.security_lock;
            this._ChangeLoginCredentialsToolStripMenuItem.Name = "_ChangeLoginCredentialsToolStripMenuItem";
            resources.ApplyResources(this._ChangeLoginCredentialsToolStripMenuItem, "_ChangeLoginCredentialsToolStripMenuItem");
            this._ChangeLoginCredentialsToolStripMenuItem.Click += this.ChangeLoginCredentialsToolStripMenuItem_Click;
            // 
            // Menu
            // 
            this.Menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._RefreshDataProviderToolStripMenuItem,
            this._ChangeLoginCredentialsToolStripMenuItem,
            toolStripSeparator2,
            this._ConnectionBarItem,
            this._UsePredefinedConnectionParentBarItem});
            this.Menu.Name = "_ContextMenu";
            this.Menu.Size = ((System.Drawing.Size)(resources.GetObject("QdbDataProviderPopupMenu.Menu.Size")));
            this.Menu.Text = resources.GetString("QdbDataProviderPopupMenu.Menu.Text");
            // 
            // QdbDataProviderPopupMenu
            // 
            this.Name = "QdbDataProviderPopupMenu";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }

        #endregion        
    }
}
