using System;
using System.Reactive.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{
  partial class CmmCharacteristicFilterControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && (components != null) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( CmmCharacteristicFilterControl ) );
      this.panel1 = new System.Windows.Forms.Panel();
      this._LastMeasurementOnly_Checkbox = new System.Windows.Forms.CheckBox();
      this.label3 = new System.Windows.Forms.Label();
      this._CharacteristicsWithMeasurementValuesCheckBox = new System.Windows.Forms.CheckBox();
      this._CharacteristicOOTCheckBox = new System.Windows.Forms.CheckBox();
      this._CharacteristicOOWCheckBox = new System.Windows.Forms.CheckBox();
      this._FilteringByMeasurementDataHeaderGroupBox = new Zenlelio.WELVIREL.Controls.HeaderGroupBox();
      this.panel2 = new System.Windows.Forms.Panel();
      this._NameLabel = new System.Windows.Forms.Label();
      this.headerGroupBox1 = new Zenlelio.WELVIREL.Controls.HeaderGroupBox();
      this._InspectionPlanFilterControl = new InspectionPlanFilterControl();
      this._DepthNumericUpDown = new System.Windows.Forms.NumericUpDown();
      this._CharacteristicDepthCheckBox = new System.Windows.Forms.CheckBox();
      this._TolerancedCharacteristicsCheckBox = new System.Windows.Forms.CheckBox();
      this._SelectionCriteriaHost = new System.Windows.Forms.Integration.ElementHost();
      this.panel1.SuspendLayout();
      this.panel2.SuspendLayout();
      ( (System.ComponentModel.ISupportInitialize)( this._DepthNumericUpDown ) ).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Controls.Add( this._LastMeasurementOnly_Checkbox );
      this.panel1.Controls.Add( this.label3 );
      this.panel1.Controls.Add( this._CharacteristicsWithMeasurementValuesCheckBox );
      this.panel1.Controls.Add( this._CharacteristicOOTCheckBox );
      this.panel1.Controls.Add( this._CharacteristicOOWCheckBox );
      this.panel1.Controls.Add( this._FilteringByMeasurementDataHeaderGroupBox );
      resources.ApplyResources( this.panel1, "panel1" );
      this.panel1.Name = "panel1";
      // 
      // _LastMeasurementOnly_Checkbox
      // 
      resources.ApplyResources( this._LastMeasurementOnly_Checkbox, "_LastMeasurementOnly_Checkbox" );
      this._LastMeasurementOnly_Checkbox.Name = "_LastMeasurementOnly_Checkbox";
      this._LastMeasurementOnly_Checkbox.UseVisualStyleBackColor = true;
      this._LastMeasurementOnly_Checkbox.CheckedChanged += new System.EventHandler( this.FilterChanged );
      // 
      // label3
      // 
      resources.ApplyResources( this.label3, "label3" );
      this.label3.Name = "label3";
      // 
      // _CharacteristicsWithMeasurementValuesCheckBox
      // 
      resources.ApplyResources( this._CharacteristicsWithMeasurementValuesCheckBox, "_CharacteristicsWithMeasurementValuesCheckBox" );
      this._CharacteristicsWithMeasurementValuesCheckBox.Name = "_CharacteristicsWithMeasurementValuesCheckBox";
      this._CharacteristicsWithMeasurementValuesCheckBox.UseVisualStyleBackColor = true;
      this._CharacteristicsWithMeasurementValuesCheckBox.CheckedChanged += new System.EventHandler( this.FilterChanged );
      // 
      // _CharacteristicOOTCheckBox
      // 
      resources.ApplyResources( this._CharacteristicOOTCheckBox, "_CharacteristicOOTCheckBox" );
      this._CharacteristicOOTCheckBox.Name = "_CharacteristicOOTCheckBox";
      this._CharacteristicOOTCheckBox.UseVisualStyleBackColor = true;
      this._CharacteristicOOTCheckBox.CheckedChanged += new System.EventHandler( this.FilterChanged );
      // 
      // _CharacteristicOOWCheckBox
      // 
      resources.ApplyResources( this._CharacteristicOOWCheckBox, "_CharacteristicOOWCheckBox" );
      this._CharacteristicOOWCheckBox.Name = "_CharacteristicOOWCheckBox";
      this._CharacteristicOOWCheckBox.UseVisualStyleBackColor = true;
      this._CharacteristicOOWCheckBox.CheckedChanged += new System.EventHandler( this.FilterChanged );
      // 
      // _FilteringByMeasurementDataHeaderGroupBox
      // 
      resources.ApplyResources( this._FilteringByMeasurementDataHeaderGroupBox, "_FilteringByMeasurementDataHeaderGroupBox" );
      this._FilteringByMeasurementDataHeaderGroupBox.Name = "_FilteringByMeasurementDataHeaderGroupBox";
      this._FilteringByMeasurementDataHeaderGroupBox.TabStop = false;
      // 
      // panel2
      // 
      this.panel2.Controls.Add( this._SelectionCriteriaHost );
      this.panel2.Controls.Add( this._NameLabel );
      this.panel2.Controls.Add( this.headerGroupBox1 );
      this.panel2.Controls.Add( this._InspectionPlanFilterControl );
      this.panel2.Controls.Add( this._DepthNumericUpDown );
      this.panel2.Controls.Add( this._CharacteristicDepthCheckBox );
      this.panel2.Controls.Add( this._TolerancedCharacteristicsCheckBox );
      resources.ApplyResources( this.panel2, "panel2" );
      this.panel2.Name = "panel2";
      // 
      // _NameLabel
      // 
      resources.ApplyResources( this._NameLabel, "_NameLabel" );
      this._NameLabel.Name = "_NameLabel";
      // 
      // headerGroupBox1
      // 
      resources.ApplyResources( this.headerGroupBox1, "headerGroupBox1" );
      this.headerGroupBox1.Name = "headerGroupBox1";
      this.headerGroupBox1.TabStop = false;
      // 
      // _InspectionPlanFilterControl
      // 
      resources.ApplyResources( this._InspectionPlanFilterControl, "_InspectionPlanFilterControl" );
      this._InspectionPlanFilterControl.FilterCharacteristicName = "";
      this._InspectionPlanFilterControl.Name = "_InspectionPlanFilterControl";
      this._InspectionPlanFilterControl.FilterChanged += new System.EventHandler( this.FilterChanged );
      // 
      // _DepthNumericUpDown
      // 
      resources.ApplyResources( this._DepthNumericUpDown, "_DepthNumericUpDown" );
      this._DepthNumericUpDown.Maximum = new decimal( new int[] {
            1000000,
            0,
            0,
            0} );
      this._DepthNumericUpDown.Minimum = new decimal( new int[] {
            1,
            0,
            0,
            0} );
      this._DepthNumericUpDown.Name = "_DepthNumericUpDown";
      this._DepthNumericUpDown.Value = new decimal( new int[] {
            1,
            0,
            0,
            0} );
      this._DepthNumericUpDown.ValueChanged += new System.EventHandler( this.FilterChanged );
      // 
      // _CharacteristicDepthCheckBox
      // 
      resources.ApplyResources( this._CharacteristicDepthCheckBox, "_CharacteristicDepthCheckBox" );
      this._CharacteristicDepthCheckBox.Name = "_CharacteristicDepthCheckBox";
      this._CharacteristicDepthCheckBox.UseVisualStyleBackColor = true;
      this._CharacteristicDepthCheckBox.CheckedChanged += new System.EventHandler( this.FilterChanged );
      // 
      // _TolerancedCharacteristicsCheckBox
      // 
      resources.ApplyResources( this._TolerancedCharacteristicsCheckBox, "_TolerancedCharacteristicsCheckBox" );
      this._TolerancedCharacteristicsCheckBox.Name = "_TolerancedCharacteristicsCheckBox";
      this._TolerancedCharacteristicsCheckBox.UseVisualStyleBackColor = true;
      this._TolerancedCharacteristicsCheckBox.CheckedChanged += new System.EventHandler( this.FilterChanged );
      // 
      // _SelectionCriteriaHost
      // 
      resources.ApplyResources(this._SelectionCriteriaHost, "_SelectionCriteriaHost");
      this._SelectionCriteriaHost.Name = "_SelectionCriteriaHost";
      this._SelectionCriteriaHost.Child = null;
      // 
      // CmmCharacteristicFilterControl
      // 
      resources.ApplyResources( this, "$this" );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.Controls.Add( this.panel2 );
      this.Controls.Add( this.panel1 );
      this.Name = "CmmCharacteristicFilterControl";
      this.panel1.ResumeLayout( false );
      this.panel1.PerformLayout();
      this.panel2.ResumeLayout( false );
      this.panel2.PerformLayout();
      ( (System.ComponentModel.ISupportInitialize)( this._DepthNumericUpDown ) ).EndInit();
      this.ResumeLayout( false );

    }

    #endregion

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.CheckBox _LastMeasurementOnly_Checkbox;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox _CharacteristicsWithMeasurementValuesCheckBox;
    private System.Windows.Forms.CheckBox _CharacteristicOOTCheckBox;
    private System.Windows.Forms.CheckBox _CharacteristicOOWCheckBox;
    private HeaderGroupBox _FilteringByMeasurementDataHeaderGroupBox;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Label _NameLabel;
    private HeaderGroupBox headerGroupBox1;
    private InspectionPlanFilterControl _InspectionPlanFilterControl;
    private System.Windows.Forms.NumericUpDown _DepthNumericUpDown;
    private System.Windows.Forms.CheckBox _CharacteristicDepthCheckBox;
    private System.Windows.Forms.CheckBox _TolerancedCharacteristicsCheckBox;
    private System.Windows.Forms.Integration.ElementHost _SelectionCriteriaHost;
  }
}
