using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.Globals;
using System.ComponentModel;
using System.Windows.Forms;
using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    /// <summary>
    /// Shows detailed information about the <see cref="SearchCriteria"/>.
    /// </summary>
    public class SearchCriteriaInfoDialog : Form
    {
        private Button _CloseButton;
        private ListView _SearchCriteriaListView;
        private ColumnHeader columnHeader1;
        private Container components;

        /// <summary>
        /// Creates an instance of <see cref="SearchCriteriaInfoDialog"/>.
        /// </summary>
        public SearchCriteriaInfoDialog()
        {
            InitializeComponent();
            Globals.Globals.ApplyDefaultControlFont(this);
        }

        /// <summary>
        /// The data provider providing the search criteria.
        /// </summary>
        public DataProvider Provider { get; set; }


        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.ColumnHeader columnHeader2;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs.SearchCriteriaInfoDialog));
            this._CloseButton = new System.Windows.Forms.Button();
            this._SearchCriteriaListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // columnHeader2
            // 
            resources.ApplyResources(columnHeader2, "columnHeader2");
            // 
            // _CloseButton
            // 
            resources.ApplyResources(this._CloseButton, "_CloseButton");
            this._CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._CloseButton.Name = "_CloseButton";
            // 
            // _SearchCriteriaListView
            // 
            resources.ApplyResources(this._SearchCriteriaListView, "_SearchCriteriaListView");
            this._SearchCriteriaListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            columnHeader2});
            this._SearchCriteriaListView.MultiSelect = false;
            this._SearchCriteriaListView.Name = "_SearchCriteriaListView";
            this._SearchCriteriaListView.UseCompatibleStateImageBehavior = false;
            this._SearchCriteriaListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // SearchCriteriaInfoDialog
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._CloseButton;
            this.Controls.Add(this._CloseButton);
            this.Controls.Add(this._SearchCriteriaListView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchCriteriaInfoDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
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

        protected override void OnShown(EventArgs e)
        {
            this._SearchCriteriaListView.Items.Clear();

            if (this.Provider != null)
            {
                var selectionTypeConverter = new QdbSelectionTypeConverter(this.Provider.InspectionPlanService, false);
                foreach (Page page in this.Provider.Report.Pages)
                {
                    var searchCriteriaSelectors = this.Provider.SearchCriteriaManager.GetAllSearchCriteriaSelectors(page);
                    
                    foreach (var searchCriteriaSelector in searchCriteriaSelectors)
                    {
                        string label = string.Format("{0} - {1}", page.PageIndex + 1, page.GetLocalizedPageDescription());

                        string amsLayerName = this.Provider.SearchCriteriaManager.GetAmsLayer(searchCriteriaSelector)?.Name;
                        if(!string.IsNullOrEmpty(amsLayerName))
                        {
                            label += $" - {amsLayerName}";
                        }

                        string selectionInformation = selectionTypeConverter.ConvertToString(this.Provider.SearchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector));
                        this._SearchCriteriaListView.Items.Add(new ListViewItem(new string[] { label, selectionInformation }));
                    }
                }
            }

            base.OnShown(e);
        }
    }
}
