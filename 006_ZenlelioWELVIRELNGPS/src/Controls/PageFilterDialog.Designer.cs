namespace Zenlelio.WELVIREL.NGPS.Controls
{
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;


  public partial class PageFilterDialog
  {
    private IContainer components;
    private Button _OkButton;
    private CheckBox _WarningLastMeasCheckBox;
    private CheckBox _ErrorLastMeasCheckBox;
    private TabControl _TabControl;
    private TabPage _NameOrGroupFilter_TabPage;
    private CheckBox _AllNameOrGroupCheckBox;
    private CheckBox _SortNameOrGroupCheckBox;
    private RadioButton _FilterByNameRadioButton;
    private RadioButton _FilterByGroupRadioButton;
    private ImageList _ImageList;
    private RadioButton _NoMeasDataFilterRadioButton;
    private RadioButton _MeasDataPagesRadioButton;
    private RadioButton _WarningDataPagesRadioButton;
    private RadioButton _ErrorDataPagesRadioButton;
    private TabPage _KeywordFilter_TabPage;
    private CheckBox _AllKeywordCheckBox;
    private CheckBox _SortKeywordCheckBox;
    private TabPage _AllwaysVisiblePages_TabPage;
    private ListView _NameOrGroupListView;
    private ListView _KeywordListView;
    private ListView _AdditionalPagesListView;
    private TabPage _MeasuredData_TabPage;


    /// <summary>
    /// Releases the resources used by the dialog.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }


    private void InitializeComponent()
    {
      this.components = new Container();
      var resources = new ComponentResourceManager(typeof(PageFilterDialog));
      this._OkButton = new Button();
      this._WarningLastMeasCheckBox = new CheckBox();
      this._ErrorLastMeasCheckBox = new CheckBox();
      this._TabControl = new TabControl();
      this._NameOrGroupFilter_TabPage = new TabPage();
      this._NameOrGroupListView = new ListView();
      this._AllNameOrGroupCheckBox = new CheckBox();
      this._SortNameOrGroupCheckBox = new CheckBox();
      this._FilterByNameRadioButton = new RadioButton();
      this._FilterByGroupRadioButton = new RadioButton();
      this._KeywordFilter_TabPage = new TabPage();
      this._KeywordListView = new ListView();
      this._AllKeywordCheckBox = new CheckBox();
      this._SortKeywordCheckBox = new CheckBox();
      this._MeasuredData_TabPage = new TabPage();
      this._NoMeasDataFilterRadioButton = new RadioButton();
      this._MeasDataPagesRadioButton = new RadioButton();
      this._WarningDataPagesRadioButton = new RadioButton();
      this._ErrorDataPagesRadioButton = new RadioButton();
      this._AllwaysVisiblePages_TabPage = new TabPage();
      this._AdditionalPagesListView = new ListView();
      this._ImageList = new ImageList(this.components);
      this._TabControl.SuspendLayout();
      this._NameOrGroupFilter_TabPage.SuspendLayout();
      this._KeywordFilter_TabPage.SuspendLayout();
      this._MeasuredData_TabPage.SuspendLayout();
      this._AllwaysVisiblePages_TabPage.SuspendLayout();
      this.SuspendLayout();

      // _OkButton
      resources.ApplyResources(this._OkButton, "_OkButton");
      this._OkButton.DialogResult = DialogResult.OK;
      this._OkButton.Name = "_OkButton";
      this._OkButton.UseVisualStyleBackColor = true;

      // _WarningLastMeasCheckBox
      resources.ApplyResources(this._WarningLastMeasCheckBox, "_WarningLastMeasCheckBox");
      this._WarningLastMeasCheckBox.Name = "_WarningLastMeasCheckBox";
      this._WarningLastMeasCheckBox.UseVisualStyleBackColor = true;
      this._WarningLastMeasCheckBox.CheckedChanged += this.WarningLastMeasCheckBox_CheckedChanged;

      // _ErrorLastMeasCheckBox
      resources.ApplyResources(this._ErrorLastMeasCheckBox, "_ErrorLastMeasCheckBox");
      this._ErrorLastMeasCheckBox.Name = "_ErrorLastMeasCheckBox";
      this._ErrorLastMeasCheckBox.UseVisualStyleBackColor = true;
      this._ErrorLastMeasCheckBox.CheckedChanged += this.ErrorLastMeasCheckBox_CheckedChanged;

      // _TabControl
      resources.ApplyResources(this._TabControl, "_TabControl");
      this._TabControl.Controls.Add(this._NameOrGroupFilter_TabPage);
      this._TabControl.Controls.Add(this._KeywordFilter_TabPage);
      this._TabControl.Controls.Add(this._MeasuredData_TabPage);
      this._TabControl.Controls.Add(this._AllwaysVisiblePages_TabPage);
      this._TabControl.ImageList = this._ImageList;
      this._TabControl.Name = "_TabControl";
      this._TabControl.SelectedIndex = 0;

      // _NameOrGroupFilter_TabPage
      this._NameOrGroupFilter_TabPage.Controls.Add(this._NameOrGroupListView);
      this._NameOrGroupFilter_TabPage.Controls.Add(this._AllNameOrGroupCheckBox);
      this._NameOrGroupFilter_TabPage.Controls.Add(this._SortNameOrGroupCheckBox);
      this._NameOrGroupFilter_TabPage.Controls.Add(this._FilterByNameRadioButton);
      this._NameOrGroupFilter_TabPage.Controls.Add(this._FilterByGroupRadioButton);
      resources.ApplyResources(this._NameOrGroupFilter_TabPage, "_NameOrGroupFilter_TabPage");
      this._NameOrGroupFilter_TabPage.Name = "_NameOrGroupFilter_TabPage";
      this._NameOrGroupFilter_TabPage.UseVisualStyleBackColor = true;

      // _NameOrGroupListView
      resources.ApplyResources(this._NameOrGroupListView, "_NameOrGroupListView");
      this._NameOrGroupListView.CheckBoxes = true;
      this._NameOrGroupListView.HeaderStyle = ColumnHeaderStyle.None;
      this._NameOrGroupListView.Name = "_NameOrGroupListView";
      this._NameOrGroupListView.ShowItemToolTips = true;
      this._NameOrGroupListView.UseCompatibleStateImageBehavior = false;
      this._NameOrGroupListView.View = View.List;

      // _AllNameOrGroupCheckBox
      resources.ApplyResources(this._AllNameOrGroupCheckBox, "_AllNameOrGroupCheckBox");
      this._AllNameOrGroupCheckBox.Name = "_AllNameOrGroupCheckBox";
      this._AllNameOrGroupCheckBox.UseVisualStyleBackColor = true;
      this._AllNameOrGroupCheckBox.CheckedChanged += this.NameOrGroupAllCheckBox_CheckedChanged;

      // _SortNameOrGroupCheckBox
      resources.ApplyResources(this._SortNameOrGroupCheckBox, "_SortNameOrGroupCheckBox");
      this._SortNameOrGroupCheckBox.Name = "_SortNameOrGroupCheckBox";
      this._SortNameOrGroupCheckBox.UseVisualStyleBackColor = true;
      this._SortNameOrGroupCheckBox.CheckedChanged += this.SortNameGroupCheckBox_CheckedChanged;

      // _FilterByNameRadioButton
      resources.ApplyResources(this._FilterByNameRadioButton, "_FilterByNameRadioButton");
      this._FilterByNameRadioButton.Checked = true;
      this._FilterByNameRadioButton.Name = "_FilterByNameRadioButton";
      this._FilterByNameRadioButton.TabStop = true;
      this._FilterByNameRadioButton.UseVisualStyleBackColor = true;
      this._FilterByNameRadioButton.CheckedChanged += this.FilterByRadioButton_CheckedChanged;

      // _FilterByGroupRadioButton
      resources.ApplyResources(this._FilterByGroupRadioButton, "_FilterByGroupRadioButton");
      this._FilterByGroupRadioButton.Name = "_FilterByGroupRadioButton";
      this._FilterByGroupRadioButton.UseVisualStyleBackColor = true;

      // _KeywordFilter_TabPage
      this._KeywordFilter_TabPage.Controls.Add(this._KeywordListView);
      this._KeywordFilter_TabPage.Controls.Add(this._AllKeywordCheckBox);
      this._KeywordFilter_TabPage.Controls.Add(this._SortKeywordCheckBox);
      resources.ApplyResources(this._KeywordFilter_TabPage, "_KeywordFilter_TabPage");
      this._KeywordFilter_TabPage.Name = "_KeywordFilter_TabPage";
      this._KeywordFilter_TabPage.UseVisualStyleBackColor = true;

      // _KeywordListView
      resources.ApplyResources(this._KeywordListView, "_KeywordListView");
      this._KeywordListView.CheckBoxes = true;
      this._KeywordListView.HeaderStyle = ColumnHeaderStyle.None;
      this._KeywordListView.Name = "_KeywordListView";
      this._KeywordListView.ShowItemToolTips = true;
      this._KeywordListView.UseCompatibleStateImageBehavior = false;
      this._KeywordListView.View = View.List;

      // _AllKeywordCheckBox
      resources.ApplyResources(this._AllKeywordCheckBox, "_AllKeywordCheckBox");
      this._AllKeywordCheckBox.Name = "_AllKeywordCheckBox";
      this._AllKeywordCheckBox.UseVisualStyleBackColor = true;
      this._AllKeywordCheckBox.CheckedChanged += this.KeywordAllCheckBox_CheckedChanged;

      // _SortKeywordCheckBox
      resources.ApplyResources(this._SortKeywordCheckBox, "_SortKeywordCheckBox");
      this._SortKeywordCheckBox.Name = "_SortKeywordCheckBox";
      this._SortKeywordCheckBox.UseVisualStyleBackColor = true;
      this._SortKeywordCheckBox.CheckedChanged += this.SortKeywordCheckBox_CheckedChanged;

      // _MeasuredData_TabPage
      this._MeasuredData_TabPage.Controls.Add(this._NoMeasDataFilterRadioButton);
      this._MeasuredData_TabPage.Controls.Add(this._MeasDataPagesRadioButton);
      this._MeasuredData_TabPage.Controls.Add(this._WarningDataPagesRadioButton);
      this._MeasuredData_TabPage.Controls.Add(this._ErrorDataPagesRadioButton);
      this._MeasuredData_TabPage.Controls.Add(this._WarningLastMeasCheckBox);
      this._MeasuredData_TabPage.Controls.Add(this._ErrorLastMeasCheckBox);
      resources.ApplyResources(this._MeasuredData_TabPage, "_MeasuredData_TabPage");
      this._MeasuredData_TabPage.Name = "_MeasuredData_TabPage";
      this._MeasuredData_TabPage.UseVisualStyleBackColor = true;

      // _NoMeasDataFilterRadioButton
      resources.ApplyResources(this._NoMeasDataFilterRadioButton, "_NoMeasDataFilterRadioButton");
      this._NoMeasDataFilterRadioButton.Name = "_NoMeasDataFilterRadioButton";
      this._NoMeasDataFilterRadioButton.UseVisualStyleBackColor = true;
      this._NoMeasDataFilterRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;

      // _MeasDataPagesRadioButton
      resources.ApplyResources(this._MeasDataPagesRadioButton, "_MeasDataPagesRadioButton");
      this._MeasDataPagesRadioButton.Name = "_MeasDataPagesRadioButton";
      this._MeasDataPagesRadioButton.UseVisualStyleBackColor = true;
      this._MeasDataPagesRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;

      // _WarningDataPagesRadioButton
      resources.ApplyResources(this._WarningDataPagesRadioButton, "_WarningDataPagesRadioButton");
      this._WarningDataPagesRadioButton.Name = "_WarningDataPagesRadioButton";
      this._WarningDataPagesRadioButton.UseVisualStyleBackColor = true;
      this._WarningDataPagesRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;

      // _ErrorDataPagesRadioButton
      resources.ApplyResources(this._ErrorDataPagesRadioButton, "_ErrorDataPagesRadioButton");
      this._ErrorDataPagesRadioButton.Name = "_ErrorDataPagesRadioButton";
      this._ErrorDataPagesRadioButton.UseVisualStyleBackColor = true;
      this._ErrorDataPagesRadioButton.CheckedChanged += this.NoMeasDataFilterRadioButton_CheckedChanged;

      // _AllwaysVisiblePages_TabPage
      this._AllwaysVisiblePages_TabPage.Controls.Add(this._AdditionalPagesListView);
      resources.ApplyResources(this._AllwaysVisiblePages_TabPage, "_AllwaysVisiblePages_TabPage");
      this._AllwaysVisiblePages_TabPage.Name = "_AllwaysVisiblePages_TabPage";
      this._AllwaysVisiblePages_TabPage.UseVisualStyleBackColor = true;

      // _AdditionalPagesListView
      resources.ApplyResources(this._AdditionalPagesListView, "_AdditionalPagesListView");
      this._AdditionalPagesListView.CheckBoxes = true;
      this._AdditionalPagesListView.HeaderStyle = ColumnHeaderStyle.None;
      this._AdditionalPagesListView.Name = "_AdditionalPagesListView";
      this._AdditionalPagesListView.UseCompatibleStateImageBehavior = false;
      this._AdditionalPagesListView.View = View.List;

      // _ImageList
      this._ImageList.ImageStream = (ImageListStreamer)resources.GetObject("_ImageList.ImageStream");
      this._ImageList.TransparentColor = Color.Transparent;
      this._ImageList.Images.SetKeyName(0, "documents.png");
      this._ImageList.Images.SetKeyName(1, "comment.png");
      this._ImageList.Images.SetKeyName(2, "QualityTrafficLightElement.png");

      // PageFilterDialog
      this.AcceptButton = this._OkButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.CancelButton = this._OkButton;
      this.Controls.Add(this._TabControl);
      this.Controls.Add(this._OkButton);
      this.Name = "PageFilterDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this._TabControl.ResumeLayout(false);
      this._NameOrGroupFilter_TabPage.ResumeLayout(false);
      this._NameOrGroupFilter_TabPage.PerformLayout();
      this._KeywordFilter_TabPage.ResumeLayout(false);
      this._KeywordFilter_TabPage.PerformLayout();
      this._MeasuredData_TabPage.ResumeLayout(false);
      this._MeasuredData_TabPage.PerformLayout();
      this._AllwaysVisiblePages_TabPage.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
