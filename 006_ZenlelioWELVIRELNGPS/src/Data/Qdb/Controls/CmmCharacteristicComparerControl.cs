/*
 * Lets the user choose how characteristics are sorted: not at all, by tolerance usage from
 * measurement data (with direction and data source), or by name, number or group from the
 * inspection plan. Initialize loads the choice from a DataBinding with Changed suppressed. The two
 * comparer properties turn the current radio buttons back into comparer objects, and each returns
 * null when the other kind of sort or no sort is chosen. Every check change goes through
 * FilterChanged.
 */
using Zenlelio.WELVIREL.Controls;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Characteristic;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{
    public class CmmCharacteristicComparerControl : UserControl
    {
        private IContainer components;
        private CheckBox _LastMeasurementOnly_Checkbox;
        private RadioButton _ToleranceUsageRadioButton;
        private RadioButton _NoSorting_RadioButton;
        private RadioButton _Ascending_RadioButton;
        private Panel _ToleranceUsageDetailsPanel;
        private RadioButton _Descending_RadioButton;
        private RadioButton _CharacteristicNameRadioButton;
        private RadioButton _CharacteristicNumberRadioButton;
        private RadioButton _GroupRadioButton;
        private HeaderGroupBox _SortByMeasurementDataHeaderGroupBox;
        private HeaderGroupBox _SortByInspectionPlanDataHeaderGroupBox;
        /// <summary>
        /// Cleared by Initialize so restoring the saved state does not raise Changed.
        /// </summary>
        private bool _EventsEnabled = true;

        public CmmCharacteristicComparerControl()
        {
            InitializeComponent();
        }

        public event EventHandler Changed;

        /// <summary>
        /// Only the tolerance usage choice yields a comparer. Direction is descending unless
        /// Ascending is checked, and the data source is all fetched measurements unless the
        /// checkbox is set.
        /// </summary>
        public MultiCharacteristicComparer CharacteristicComparer
        {
            get
            {
                MultiCharacteristicComparer result = null;
                if (_ToleranceUsageRadioButton.Checked)
                {
                    result = new ToleranceUsageMultiCharacteristicComparer()
                    {
                        SortOrder = _Ascending_RadioButton.Checked ? ListSortDirection.Ascending : ListSortDirection.Descending,
                        DataSource = _LastMeasurementOnly_Checkbox.Checked ? DataSourceType.LastMeasurement : DataSourceType.AllFetchedMeasurements,
                    };

                }
                return result;
            }
        }

        /// <summary>
        /// Null when none of the three inspection-plan buttons is checked, which includes no
        /// sorting and tolerance usage.
        /// </summary>
        public InspectionPlanEntityComparer InspectionPlanComparer
        {
            get
            {
                InspectionPlanEntityComparer result = null;
                if (_CharacteristicNameRadioButton.Checked)
                {
                    result = InspectionPlanEntityComparer.Create(CompareMode.WithoutSubIdInNaturalOrder);
                }
                else if (_CharacteristicNumberRadioButton.Checked)
                {
                    result = InspectionPlanEntityComparer.Create(CompareMode.Id);
                }
                else if (_GroupRadioButton.Checked)
                {
                    result = InspectionPlanEntityComparer.Create(CompareMode.WithoutSubIdInGroupedNaturalOrder);
                }

                return result;
            }
        }

        public void Initialize(DataBinding.DataBinding pageDataBinding)
        {
            // The characteristic comparer is checked first, so the inspection-plan comparer is
            // read only when the characteristic comparer is null. A mode matching none of the
            // branches leaves the buttons as they were.
            MultiCharacteristicComparer multiCharacteristicComparer = pageDataBinding.CharacteristicComparer;
            InspectionPlanEntityComparer inspectionPlanComparer = pageDataBinding.InspectionPlanComparer;

            _EventsEnabled = false;
            if (multiCharacteristicComparer != null)
            {
                if (multiCharacteristicComparer is ToleranceUsageMultiCharacteristicComparer)
                {
                    _ToleranceUsageRadioButton.Checked = true;
                }
                _Ascending_RadioButton.Checked = multiCharacteristicComparer.SortOrder == ListSortDirection.Ascending;
                _LastMeasurementOnly_Checkbox.Checked = multiCharacteristicComparer.DataSource == DataSourceType.LastMeasurement;
            }
            else if (inspectionPlanComparer != null)
            {
                if (inspectionPlanComparer.Mode == CompareMode.WithoutSubIdInNaturalOrder)
                {
                    _CharacteristicNameRadioButton.Checked = true;
                }
                else if (inspectionPlanComparer.Mode == CompareMode.WithoutSubIdInGroupedNaturalOrder)
                {
                    _GroupRadioButton.Checked = true;
                }
                else if (inspectionPlanComparer.Mode == CompareMode.Id)
                {
                    _CharacteristicNumberRadioButton.Checked = true;
                }
            }
            else
            {
                _NoSorting_RadioButton.Checked = true;
            }
            // The panel is set here as well because CheckedChanged fires only when a value
            // actually changes.
            _ToleranceUsageDetailsPanel.Enabled = this._ToleranceUsageRadioButton.Checked;

            _EventsEnabled = true;
        }

        /// <summary>
        /// Runs once per CheckedChanged, so switching between two radio buttons raises Changed
        /// twice, once for the button that is cleared and once for the one that is set. The panel
        /// state is updated even while events are suppressed.
        /// </summary>
        private void FilterChanged(object sender, EventArgs e)
        {
            if(_EventsEnabled && Changed != null)
            {
                Changed(sender, e);
            }

            this._ToleranceUsageDetailsPanel.Enabled = this._ToleranceUsageRadioButton.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Radio buttons in the same container are mutually exclusive. The five on the control form
        /// one group, and Ascending and Descending inside the panel form another. No sorting and
        /// Descending start checked.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CmmCharacteristicComparerControl));
            _LastMeasurementOnly_Checkbox = new CheckBox();
            _ToleranceUsageRadioButton = new RadioButton();
            _NoSorting_RadioButton = new RadioButton();
            _Ascending_RadioButton = new RadioButton();
            _ToleranceUsageDetailsPanel = new Panel();
            _Descending_RadioButton = new RadioButton();
            _CharacteristicNameRadioButton = new RadioButton();
            _CharacteristicNumberRadioButton = new RadioButton();
            _GroupRadioButton = new RadioButton();
            _SortByInspectionPlanDataHeaderGroupBox = new HeaderGroupBox();
            _SortByMeasurementDataHeaderGroupBox = new HeaderGroupBox();
            _ToleranceUsageDetailsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _LastMeasurementOnly_Checkbox
            // 
            resources.ApplyResources(_LastMeasurementOnly_Checkbox, "_LastMeasurementOnly_Checkbox");
            _LastMeasurementOnly_Checkbox.Name = "_LastMeasurementOnly_Checkbox";
            _LastMeasurementOnly_Checkbox.UseVisualStyleBackColor = true;
            _LastMeasurementOnly_Checkbox.CheckedChanged += FilterChanged;
            // 
            // _ToleranceUsageRadioButton
            // 
            resources.ApplyResources(_ToleranceUsageRadioButton, "_ToleranceUsageRadioButton");
            _ToleranceUsageRadioButton.Name = "_ToleranceUsageRadioButton";
            _ToleranceUsageRadioButton.UseVisualStyleBackColor = true;
            _ToleranceUsageRadioButton.CheckedChanged += FilterChanged;
            // 
            // _NoSorting_RadioButton
            // 
            resources.ApplyResources(_NoSorting_RadioButton, "_NoSorting_RadioButton");
            _NoSorting_RadioButton.Checked = true;
            _NoSorting_RadioButton.Name = "_NoSorting_RadioButton";
            _NoSorting_RadioButton.TabStop = true;
            _NoSorting_RadioButton.UseVisualStyleBackColor = true;
            _NoSorting_RadioButton.CheckedChanged += FilterChanged;
            // 
            // _Ascending_RadioButton
            // 
            resources.ApplyResources(_Ascending_RadioButton, "_Ascending_RadioButton");
            _Ascending_RadioButton.Image = Icons16.arrow_up;
            _Ascending_RadioButton.Name = "_Ascending_RadioButton";
            _Ascending_RadioButton.UseVisualStyleBackColor = true;
            _Ascending_RadioButton.CheckedChanged += FilterChanged;
            // 
            // _ToleranceUsageDetailsPanel
            // 
            resources.ApplyResources(_ToleranceUsageDetailsPanel, "_ToleranceUsageDetailsPanel");
            _ToleranceUsageDetailsPanel.Controls.Add(_Ascending_RadioButton);
            _ToleranceUsageDetailsPanel.Controls.Add(_Descending_RadioButton);
            _ToleranceUsageDetailsPanel.Controls.Add(_LastMeasurementOnly_Checkbox);
            _ToleranceUsageDetailsPanel.Name = "_ToleranceUsageDetailsPanel";
            // 
            // _Descending_RadioButton
            // 
            resources.ApplyResources(_Descending_RadioButton, "_Descending_RadioButton");
            _Descending_RadioButton.Checked = true;
            _Descending_RadioButton.Image = Icons16.arrow_down;
            _Descending_RadioButton.Name = "_Descending_RadioButton";
            _Descending_RadioButton.TabStop = true;
            _Descending_RadioButton.UseVisualStyleBackColor = true;
            _Descending_RadioButton.CheckedChanged += FilterChanged;
            // 
            // _CharacteristicNameRadioButton
            // 
            resources.ApplyResources(_CharacteristicNameRadioButton, "_CharacteristicNameRadioButton");
            _CharacteristicNameRadioButton.Name = "_CharacteristicNameRadioButton";
            _CharacteristicNameRadioButton.UseVisualStyleBackColor = true;
            _CharacteristicNameRadioButton.CheckedChanged += FilterChanged;
            // 
            // _CharacteristicNumberRadioButton
            // 
            resources.ApplyResources(_CharacteristicNumberRadioButton, "_CharacteristicNumberRadioButton");
            _CharacteristicNumberRadioButton.Name = "_CharacteristicNumberRadioButton";
            _CharacteristicNumberRadioButton.UseVisualStyleBackColor = true;
            _CharacteristicNumberRadioButton.CheckedChanged += FilterChanged;
            // 
            // _GroupRadioButton
            // 
            resources.ApplyResources(_GroupRadioButton, "_GroupRadioButton");
            _GroupRadioButton.Name = "_GroupRadioButton";
            _GroupRadioButton.UseVisualStyleBackColor = true;
            _GroupRadioButton.CheckedChanged += FilterChanged;
            // 
            // _SortByInspectionPlanDataHeaderGroupBox
            // 
            resources.ApplyResources(_SortByInspectionPlanDataHeaderGroupBox, "_SortByInspectionPlanDataHeaderGroupBox");
            _SortByInspectionPlanDataHeaderGroupBox.Name = "_SortByInspectionPlanDataHeaderGroupBox";
            _SortByInspectionPlanDataHeaderGroupBox.TabStop = false;
            // 
            // _SortByMeasurementDataHeaderGroupBox
            // 
            resources.ApplyResources(_SortByMeasurementDataHeaderGroupBox, "_SortByMeasurementDataHeaderGroupBox");
            _SortByMeasurementDataHeaderGroupBox.Name = "_SortByMeasurementDataHeaderGroupBox";
            _SortByMeasurementDataHeaderGroupBox.TabStop = false;
            // 
            // CmmCharacteristicComparerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(_ToleranceUsageRadioButton);
            this.Controls.Add(_SortByMeasurementDataHeaderGroupBox);
            this.Controls.Add(_SortByInspectionPlanDataHeaderGroupBox);
            this.Controls.Add(_GroupRadioButton);
            this.Controls.Add(_CharacteristicNumberRadioButton);
            this.Controls.Add(_CharacteristicNameRadioButton);
            this.Controls.Add(_NoSorting_RadioButton);
            this.Controls.Add(_ToleranceUsageDetailsPanel);
            this.Name = "CmmCharacteristicComparerControl";
            _ToleranceUsageDetailsPanel.ResumeLayout(false);
            _ToleranceUsageDetailsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
