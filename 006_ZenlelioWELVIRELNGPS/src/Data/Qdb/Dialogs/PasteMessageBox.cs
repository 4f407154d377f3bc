/*
 * Asks how to handle a paste, shows a read-only message, and records in Mode the choice made by
 * the button handler that closed it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenlelio.WELVIREL.NGPS.Globals;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    public class PasteMessageBox : Form
    {
        #region Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasteMessageBox));
            this._CancelButton = new System.Windows.Forms.Button();
            this._ReplaceButton = new System.Windows.Forms.Button();
            this._SkipButton = new System.Windows.Forms.Button();
            this._Label = new System.Windows.Forms.Label();
            this._TextBox = new System.Windows.Forms.TextBox();
            this._PictureBox = new System.Windows.Forms.PictureBox();
            this._PasteButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this._PictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _CancelButton
            // 
            this._CancelButton.AccessibleDescription = null;
            this._CancelButton.AccessibleName = null;
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.BackgroundImage = null;
            this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CancelButton.Font = null;
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.UseVisualStyleBackColor = true;
            // 
            // _ReplaceButton
            // 
            this._ReplaceButton.AccessibleDescription = null;
            this._ReplaceButton.AccessibleName = null;
            resources.ApplyResources(this._ReplaceButton, "_ReplaceButton");
            this._ReplaceButton.BackgroundImage = null;
            this._ReplaceButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._ReplaceButton.Font = null;
            this._ReplaceButton.Name = "_ReplaceButton";
            this._ReplaceButton.UseVisualStyleBackColor = true;
            this._ReplaceButton.Click += new System.EventHandler(this.ReplaceButton_Click);
            // 
            // _SkipButton
            // 
            this._SkipButton.AccessibleDescription = null;
            this._SkipButton.AccessibleName = null;
            resources.ApplyResources(this._SkipButton, "_SkipButton");
            this._SkipButton.BackgroundImage = null;
            this._SkipButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._SkipButton.Font = null;
            this._SkipButton.Name = "_SkipButton";
            this._SkipButton.UseVisualStyleBackColor = true;
            // 
            // _Label
            // 
            this._Label.AccessibleDescription = null;
            this._Label.AccessibleName = null;
            resources.ApplyResources(this._Label, "_Label");
            this._Label.Font = null;
            this._Label.Name = "_Label";
            // 
            // _TextBox
            // 
            this._TextBox.AccessibleDescription = null;
            this._TextBox.AccessibleName = null;
            resources.ApplyResources(this._TextBox, "_TextBox");
            this._TextBox.BackgroundImage = null;
            this._TextBox.Font = null;
            this._TextBox.Name = "_TextBox";
            this._TextBox.ReadOnly = true;
            // 
            // _PictureBox
            // 
            this._PictureBox.AccessibleDescription = null;
            this._PictureBox.AccessibleName = null;
            resources.ApplyResources(this._PictureBox, "_PictureBox");
            this._PictureBox.BackgroundImage = null;
            this._PictureBox.Font = null;
            this._PictureBox.Image = global::Icons32.help;
            this._PictureBox.ImageLocation = null;
            this._PictureBox.Name = "_PictureBox";
            this._PictureBox.TabStop = false;
            // 
            // _PasteButton
            // 
            this._PasteButton.AccessibleDescription = null;
            this._PasteButton.AccessibleName = null;
            resources.ApplyResources(this._PasteButton, "_PasteButton");
            this._PasteButton.BackgroundImage = null;
            this._PasteButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._PasteButton.Font = null;
            this._PasteButton.Name = "_PasteButton";
            this._PasteButton.UseVisualStyleBackColor = true;
            this._PasteButton.Click += new System.EventHandler(this.PasteButton_Click);
            // 
            // PasteMessageBox
            // 
            this.AcceptButton = this._PasteButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = null;
            this.CancelButton = this._CancelButton;
            this.Controls.Add(this._PasteButton);
            this.Controls.Add(this._TextBox);
            this.Controls.Add(this._PictureBox);
            this.Controls.Add(this._Label);
            this.Controls.Add(this._SkipButton);
            this.Controls.Add(this._ReplaceButton);
            this.Controls.Add(this._CancelButton);
            this.Font = null;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasteMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._PictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Classes, delegates and enums

        /// <summary>
        /// Choices a caller reads from Mode after the dialog closes.
        /// </summary>
        public enum PasteMode
        {
            Skip,
            Replace,
            PasteAndRename
        }

        #endregion

        #region Construction and destruction

        public PasteMessageBox()
        {
            this.InitializeComponent();

            this.ApplyDefaultControlFont();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read and written through the read-only text box, so the user can see the message but not
        /// edit it.
        /// </summary>
        public string Message
        {
            get => this._TextBox.Text;
            set => this._TextBox.Text = value;
        }

        public PasteMode Mode => this._PasteMode;

        #endregion

        #region Methods

        private void SkipButton_Click(object sender, EventArgs e)
        {
            // Each handler sets the mode before Close, so Mode already holds it when ShowDialog
            // returns.
            this._PasteMode = PasteMode.Skip;
            this.Close();
        }

        private void ReplaceButton_Click(object sender, EventArgs e)
        {
            this._PasteMode = PasteMode.Replace;
            this.Close();
        }

        private void PasteButton_Click(object sender, EventArgs e)
        {
            this._PasteMode = PasteMode.PasteAndRename;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _CancelButton;
        private System.Windows.Forms.Button _ReplaceButton;
        private System.Windows.Forms.Button _SkipButton;
        private System.Windows.Forms.Label _Label;
        private System.Windows.Forms.PictureBox _PictureBox;
        private System.Windows.Forms.TextBox _TextBox;
        private System.Windows.Forms.Button _PasteButton;

        /// <summary>
        /// Until a handler sets it, this holds Skip, the enum's zero value, including when the
        /// dialog is cancelled.
        /// </summary>
        private PasteMode _PasteMode;

        #endregion
    }
}
