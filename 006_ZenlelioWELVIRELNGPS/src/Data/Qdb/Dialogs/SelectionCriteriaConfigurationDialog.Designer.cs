using System;
using System.ComponentModel;
using System.Windows.Forms;

using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Globals.Features;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    /// <summary>
    /// Dialog for configurating basic criteria settings.
    /// </summary>
    public class SelectionCriteriaConfigurationDialog : Form
    {
        private Button _CloseButton;
        private Panel panel1;
        private FilterConfigurationViewModel _FilterConfigurationViewModel;
        private readonly FilterConfigurationView _FilterPanelConfigurationView = new FilterConfigurationView();
        private CheckBox _ShowAmsInMonitorCheckBox;
        private Container components;
        private System.Windows.Forms.Integration.ElementHost _Host;
        private QdbSelectionControlSettings _SelectionControlSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionCriteriaConfigurationDialog" /> class.
        /// </summary>
        public SelectionCriteriaConfigurationDialog()
        {
            InitializeComponent();
            Globals.Globals.ApplyDefaultControlFont(this);
            this._Host.Child = this._FilterPanelConfigurationView;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectionCriteriaConfigurationDialog));
            this._CloseButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this._ShowAmsInMonitorCheckBox = new System.Windows.Forms.CheckBox();
            this._Host = new System.Windows.Forms.Integration.ElementHost();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _CloseButton
            // 
            resources.ApplyResources(this._CloseButton, "_CloseButton");
            this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._CloseButton.Name = "_CloseButton";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this._CloseButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // _ShowAmsInMonitorCheckBox
            // 
            resources.ApplyResources(this._ShowAmsInMonitorCheckBox, "_ShowAmsInMonitorCheckBox");
            this._ShowAmsInMonitorCheckBox.Name = "_ShowAmsInMonitorCheckBox";
            this._ShowAmsInMonitorCheckBox.UseVisualStyleBackColor = true;
            // 
            // _Host
            // 
            resources.ApplyResources(this._Host, "_Host");
            this._Host.Name = "_Host";
            this._Host.Child = null;
            // 
            // SelectionCriteriaConfigurationDialog
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._CloseButton;
            this.Controls.Add(this._Host);
            this.Controls.Add(this._ShowAmsInMonitorCheckBox);
            this.Controls.Add(this.panel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectionCriteriaConfigurationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"> <c>True</c> if managed resources should be disposed; otherwise, <c>false</c>.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Intializes the dialog.
        /// </summary>
        /// <param name="isDesignMode">Indicates whether the dialog is running in designer mode.</param>
        /// <param name="configuration">The speicified ems configuration.</param>
        /// <param name="selectionControlSettings">The filter settings object (will be modified in place).</param>
        /// <param name="showGroupingAndSpecialEvaluation">Specifies whether grouping and special evaluation options will be shown.</param>
        /// <param name="advancedFilterIndeterminate">Specifies whether the indeterminate result objects will be shown to the user.</param>
        public void Initialize(
            bool isDesignMode,
            Configuration configuration,
            QdbSelectionControlSettings selectionControlSettings,
            bool showGroupingAndSpecialEvaluation,
            bool advancedFilterIndeterminate)
        {
            this._SelectionControlSettings = selectionControlSettings;

            this._ShowAmsInMonitorCheckBox.Visible = !PiWebFeatureSwitch.IsCmm;
            this._ShowAmsInMonitorCheckBox.Text = ResourceHelper.Get<QdbResources>(isDesignMode ? "ShowAmsCheckBoxText_Designer" : "ShowAmsCheckBoxText_Monitor");

            this._ShowAmsInMonitorCheckBox.CheckedChanged -= this.ShowAmsInMonitorCheckBox_CheckedChanged;
            this._ShowAmsInMonitorCheckBox.Checked = this._SelectionControlSettings.EnableAdvancedMeasurementSelection;
            this._ShowAmsInMonitorCheckBox.CheckedChanged += this.ShowAmsInMonitorCheckBox_CheckedChanged;

            this._FilterConfigurationViewModel = new FilterConfigurationViewModel(selectionControlSettings, configuration, showGroupingAndSpecialEvaluation, advancedFilterIndeterminate, true, false);
            this._FilterPanelConfigurationView.DataContext = this._FilterConfigurationViewModel;
        }

        private void ShowAmsInMonitorCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this._SelectionControlSettings != null)
            {
                this._SelectionControlSettings.EnableAdvancedMeasurementSelection = this._ShowAmsInMonitorCheckBox.Checked;
            }
        }
    }
}
