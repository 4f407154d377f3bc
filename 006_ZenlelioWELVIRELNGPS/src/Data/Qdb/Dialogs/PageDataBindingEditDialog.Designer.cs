using System.ComponentModel;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    /// <exclude/>
    public partial class PageDataBindingEditDialog
    {
        private System.Windows.Forms.TabControl _TabControl;
        private System.Windows.Forms.TabPage _CharacteristicFilterTabPage;
        private System.Windows.Forms.TabPage _CharacteristicComparerTabPage;
        private System.Windows.Forms.ImageList _ImageList;
        private IContainer components;
        private System.Windows.Forms.Button _CloseButton;
        private Controls.CmmCharacteristicFilterControl _CharacteristicFilterControl;
        private Controls.CmmCharacteristicComparerControl _CharacteristicComparerControl;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageDataBindingEditDialog));
            this._TabControl = new System.Windows.Forms.TabControl();
            this._CharacteristicFilterTabPage = new System.Windows.Forms.TabPage();
            this._CharacteristicFilterControl = new Controls.CmmCharacteristicFilterControl();
            this._CharacteristicComparerTabPage = new System.Windows.Forms.TabPage();
            this._CharacteristicComparerControl = new Controls.CmmCharacteristicComparerControl();
            this._ImageList = new System.Windows.Forms.ImageList(this.components);
            this._CloseButton = new System.Windows.Forms.Button();
            this._TabControl.SuspendLayout();
            this._CharacteristicFilterTabPage.SuspendLayout();
            this._CharacteristicComparerTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // _TabControl
            // 
            resources.ApplyResources(this._TabControl, "_TabControl");
            this._TabControl.Controls.Add(this._CharacteristicFilterTabPage);
            this._TabControl.Controls.Add(this._CharacteristicComparerTabPage);
            this._TabControl.ImageList = this._ImageList;
            this._TabControl.Name = "_TabControl";
            this._TabControl.SelectedIndex = 0;
            // 
            // _CharacteristicFilterTabPage
            // 
            this._CharacteristicFilterTabPage.Controls.Add(this._CharacteristicFilterControl);
            resources.ApplyResources(this._CharacteristicFilterTabPage, "_CharacteristicFilterTabPage");
            this._CharacteristicFilterTabPage.Name = "_CharacteristicFilterTabPage";
            this._CharacteristicFilterTabPage.UseVisualStyleBackColor = true;
            // 
            // _CharacteristicFilterControl
            // 
            resources.ApplyResources(this._CharacteristicFilterControl, "_CharacteristicFilterControl");
            this._CharacteristicFilterControl.Name = "_CharacteristicFilterControl";
            // 
            // _CharacteristicComparerTabPage
            // 
            this._CharacteristicComparerTabPage.Controls.Add(this._CharacteristicComparerControl);
            resources.ApplyResources(this._CharacteristicComparerTabPage, "_CharacteristicComparerTabPage");
            this._CharacteristicComparerTabPage.Name = "_CharacteristicComparerTabPage";
            this._CharacteristicComparerTabPage.UseVisualStyleBackColor = true;
            // 
            // _CharacteristicComparerControl
            // 
            resources.ApplyResources(this._CharacteristicComparerControl, "_CharacteristicComparerControl");
            this._CharacteristicComparerControl.Name = "_CharacteristicComparerControl";
            // 
            // _ImageList
            // 
            this._ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImageList.ImageStream")));
            this._ImageList.TransparentColor = System.Drawing.Color.Transparent;
            this._ImageList.Images.SetKeyName(0, "filter.png");
            this._ImageList.Images.SetKeyName(1, "sorting.png");
            // 
            // _CloseButton
            // 
            resources.ApplyResources(this._CloseButton, "_CloseButton");
            this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CloseButton.Name = "_CloseButton";
            this._CloseButton.UseVisualStyleBackColor = true;
            // 
            // PageDataBindingEditDialog
            // 
            this.AcceptButton = this._CloseButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._CloseButton);
            this.Controls.Add(this._TabControl);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PageDataBindingEditDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this._TabControl.ResumeLayout(false);
            this._CharacteristicFilterTabPage.ResumeLayout(false);
            this._CharacteristicComparerTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Implementation

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
