namespace Zenlelio.WELVIREL.NGPS.Controls
{
    partial class PageSelectionDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button _OkButton;
        private System.Windows.Forms.Label _PageLabel;
        private System.Windows.Forms.ToolTip _ToolTip;
        private System.Windows.Forms.Label _CurrentPageIndexLabel;
        private System.Windows.Forms.Label _CurrentPageDescriptionLabel;
        private PageStatusPictureBox _PictureBox;
        private PageStatusPictureBox _Next2PictureBox;
        private PageStatusPictureBox _Next1PictureBox;
        private PageStatusPictureBox _Next3PictureBox;
        private PageStatusPictureBox _Prev3PictureBox;
        private PageStatusPictureBox _Prev1PictureBox;
        private PageStatusPictureBox _Prev2PictureBox;
        private System.Windows.Forms.Panel _Panel;
        private System.Windows.Forms.HScrollBar _HScrollBar;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageSelectionDialog));
            _OkButton = new System.Windows.Forms.Button();
            _PageLabel = new System.Windows.Forms.Label();
            _CurrentPageIndexLabel = new System.Windows.Forms.Label();
            _PictureBox = new PageStatusPictureBox();
            _Next2PictureBox = new PageStatusPictureBox();
            _Next1PictureBox = new PageStatusPictureBox();
            _Next3PictureBox = new PageStatusPictureBox();
            _Prev3PictureBox = new PageStatusPictureBox();
            _Prev1PictureBox = new PageStatusPictureBox();
            _Prev2PictureBox = new PageStatusPictureBox();
            _CurrentPageDescriptionLabel = new System.Windows.Forms.Label();
            _ToolTip = new System.Windows.Forms.ToolTip(components);
            _Panel = new System.Windows.Forms.Panel();
            _HScrollBar = new System.Windows.Forms.HScrollBar();
            ((System.ComponentModel.ISupportInitialize)(_PictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_Next2PictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_Next1PictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_Next3PictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_Prev3PictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_Prev1PictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_Prev2PictureBox)).BeginInit();
            _Panel.SuspendLayout();
            SuspendLayout();
            //
            // _OkButton
            //
            resources.ApplyResources(_OkButton, "_OkButton");
            _OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            _OkButton.Name = "_OkButton";
            //
            // _PageLabel
            //
            resources.ApplyResources(_PageLabel, "_PageLabel");
            _PageLabel.Name = "_PageLabel";
            //
            // _CurrentPageIndexLabel
            //
            resources.ApplyResources(_CurrentPageIndexLabel, "_CurrentPageIndexLabel");
            _CurrentPageIndexLabel.Name = "_CurrentPageIndexLabel";
            //
            // _PictureBox
            //
            _PictureBox.BackColor = System.Drawing.Color.White;
            _PictureBox.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            _PictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            _PictureBox.EnableHovering = true;
            _PictureBox.FitImageToPictureBox = true;
            _PictureBox.HoverBorderColor = System.Drawing.SystemColors.ActiveCaption;
            _PictureBox.Icon = null;
            resources.ApplyResources(_PictureBox, "_PictureBox");
            _PictureBox.Name = "_PictureBox";
            _PictureBox.Page = null;
            _PictureBox.TabStop = false;
            _ToolTip.SetToolTip(_PictureBox, resources.GetString("_PictureBox.ToolTip"));
            _PictureBox.Click += PictureBox_Click;
            //
            // _Next2PictureBox
            //
            _Next2PictureBox.BackColor = System.Drawing.SystemColors.Control;
            _Next2PictureBox.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            _Next2PictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            _Next2PictureBox.EnableHovering = true;
            _Next2PictureBox.FitImageToPictureBox = true;
            _Next2PictureBox.HoverBorderColor = System.Drawing.SystemColors.ActiveCaption;
            _Next2PictureBox.Icon = null;
            resources.ApplyResources(_Next2PictureBox, "_Next2PictureBox");
            _Next2PictureBox.Name = "_Next2PictureBox";
            _Next2PictureBox.Page = null;
            _Next2PictureBox.TabStop = false;
            _Next2PictureBox.Click += PictureBox_Click;
            //
            // _Next1PictureBox
            //
            _Next1PictureBox.BackColor = System.Drawing.SystemColors.Control;
            _Next1PictureBox.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            _Next1PictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            _Next1PictureBox.EnableHovering = true;
            _Next1PictureBox.FitImageToPictureBox = true;
            _Next1PictureBox.HoverBorderColor = System.Drawing.SystemColors.ActiveCaption;
            _Next1PictureBox.Icon = null;
            resources.ApplyResources(_Next1PictureBox, "_Next1PictureBox");
            _Next1PictureBox.Name = "_Next1PictureBox";
            _Next1PictureBox.Page = null;
            _Next1PictureBox.TabStop = false;
            _Next1PictureBox.Click += PictureBox_Click;
            //
            // _Next3PictureBox
            //
            _Next3PictureBox.BackColor = System.Drawing.SystemColors.Control;
            _Next3PictureBox.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            _Next3PictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            _Next3PictureBox.EnableHovering = true;
            _Next3PictureBox.FitImageToPictureBox = true;
            _Next3PictureBox.HoverBorderColor = System.Drawing.SystemColors.ActiveCaption;
            _Next3PictureBox.Icon = null;
            resources.ApplyResources(_Next3PictureBox, "_Next3PictureBox");
            _Next3PictureBox.Name = "_Next3PictureBox";
            _Next3PictureBox.Page = null;
            _Next3PictureBox.TabStop = false;
            _Next3PictureBox.Click += PictureBox_Click;
            //
            // _Prev3PictureBox
            //
            _Prev3PictureBox.BackColor = System.Drawing.SystemColors.Control;
            _Prev3PictureBox.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            _Prev3PictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            _Prev3PictureBox.EnableHovering = true;
            _Prev3PictureBox.FitImageToPictureBox = true;
            _Prev3PictureBox.HoverBorderColor = System.Drawing.SystemColors.ActiveCaption;
            _Prev3PictureBox.Icon = null;
            resources.ApplyResources(_Prev3PictureBox, "_Prev3PictureBox");
            _Prev3PictureBox.Name = "_Prev3PictureBox";
            _Prev3PictureBox.Page = null;
            _Prev3PictureBox.TabStop = false;
            _Prev3PictureBox.Click += PictureBox_Click;
            //
            // _Prev1PictureBox
            //
            _Prev1PictureBox.BackColor = System.Drawing.SystemColors.Control;
            _Prev1PictureBox.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            _Prev1PictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            _Prev1PictureBox.EnableHovering = true;
            _Prev1PictureBox.FitImageToPictureBox = true;
            _Prev1PictureBox.HoverBorderColor = System.Drawing.SystemColors.ActiveCaption;
            _Prev1PictureBox.Icon = null;
            resources.ApplyResources(_Prev1PictureBox, "_Prev1PictureBox");
            _Prev1PictureBox.Name = "_Prev1PictureBox";
            _Prev1PictureBox.Page = null;
            _Prev1PictureBox.TabStop = false;
            _Prev1PictureBox.Click += PictureBox_Click;
            //
            // _Prev2PictureBox
            //
            _Prev2PictureBox.BackColor = System.Drawing.SystemColors.Control;
            _Prev2PictureBox.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            _Prev2PictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            _Prev2PictureBox.EnableHovering = true;
            _Prev2PictureBox.FitImageToPictureBox = true;
            _Prev2PictureBox.HoverBorderColor = System.Drawing.SystemColors.ActiveCaption;
            _Prev2PictureBox.Icon = null;
            resources.ApplyResources(_Prev2PictureBox, "_Prev2PictureBox");
            _Prev2PictureBox.Name = "_Prev2PictureBox";
            _Prev2PictureBox.Page = null;
            _Prev2PictureBox.TabStop = false;
            _Prev2PictureBox.Click += PictureBox_Click;
            //
            // _CurrentPageDescriptionLabel
            //
            resources.ApplyResources(_CurrentPageDescriptionLabel, "_CurrentPageDescriptionLabel");
            _CurrentPageDescriptionLabel.Name = "_CurrentPageDescriptionLabel";
            //
            // _Panel
            //
            _Panel.BackColor = System.Drawing.SystemColors.Window;
            _Panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            _Panel.Controls.Add(_HScrollBar);
            _Panel.Controls.Add(_PictureBox);
            _Panel.Controls.Add(_Next1PictureBox);
            _Panel.Controls.Add(_Prev1PictureBox);
            _Panel.Controls.Add(_Prev2PictureBox);
            _Panel.Controls.Add(_Next2PictureBox);
            _Panel.Controls.Add(_CurrentPageDescriptionLabel);
            _Panel.Controls.Add(_OkButton);
            _Panel.Controls.Add(_PageLabel);
            _Panel.Controls.Add(_Prev3PictureBox);
            _Panel.Controls.Add(_CurrentPageIndexLabel);
            _Panel.Controls.Add(_Next3PictureBox);
            resources.ApplyResources(_Panel, "_Panel");
            _Panel.Name = "_Panel";
            //
            // _HScrollBar
            //
            resources.ApplyResources(_HScrollBar, "_HScrollBar");
            _HScrollBar.LargeChange = 1;
            _HScrollBar.Maximum = 10;
            _HScrollBar.Minimum = 1;
            _HScrollBar.Name = "_HScrollBar";
            _HScrollBar.Value = 1;
            _HScrollBar.Scroll += ScrollBar_Scroll;
            _HScrollBar.ValueChanged += ScrollBar_ValueChanged;
            //
            // PageSelectionDialog
            //
            AcceptButton = _OkButton;
            resources.ApplyResources(this, "$this");
            CancelButton = _OkButton;
            Controls.Add(_Panel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PageSelectionDialog";
            ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(_PictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_Next2PictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_Next1PictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_Next3PictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_Prev3PictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_Prev1PictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_Prev2PictureBox)).EndInit();
            _Panel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
