/*
 * Shows a search dialog over a database's inspection plan, listing only parts, and lets the user
 * find entries by a wildcard name pattern. OnLoad connects a parts-only model on a thread-pool
 * task, then on the UI thread wraps it in a filtering model bound to the path restriction and
 * hands it to the tree view. Connection and PathRestriction are read at that point, so they must
 * be set before the form is shown. Typing starts a 250 ms timer whose tick applies the pattern,
 * highlights and expands the matches and updates the count label. A double-click raises
 * PathsDoubleClicked with the selected paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    public class PartSearchDialog : Form
    {
        #region Fields

        private DatabaseConnection _Connection;
        private PathInformation[] _PathRestriction;
        /// <summary>
        /// The filter object stays the same after load; SearchTimer_Tick only changes its
        /// CharacteristicName, and the filtering model keeps using it.
        /// </summary>
        private Filter _ActiveFilter;
        /// <summary>
        /// Stays null until the load continuation runs, and SearchTimer_Tick checks for that.
        /// </summary>
        private FilteringInspectionPlanModel _Model;

        private readonly IQualityDatabaseFactory _QualityDatabaseFactory;

        /// <summary>
        /// Static, so every dialog instance in the process shares this history;
        /// SearchComboBox_Leave trims it past 20 entries.
        /// </summary>
        private static List<string> _SearchHistory = new List<string>();
        /// <summary>
        /// Captured on the thread that constructs the form, so the background connect can marshal
        /// errors back to it.
        /// </summary>
        private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;

        #endregion

        #region Constructors

        public PartSearchDialog(IQualityDatabaseFactory qualityDatabaseFactory)
        {
            _QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));

            this.InitializeComponent();

            this.ApplyDefaultControlFont();

            this._SearchComboBox.Items.AddRange(_SearchHistory.Select(s => (object)s).ToArray());
            this._InspectionPlanTreeView.ShowRawDataOverlays = false;
            this._InspectionPlanTreeView.ItemDoubleClickEvent += this.InspectionPlanTreeView_ItemDoubleClickEvent;
            // Before loading, the label shows zero for both counts.
            this._CountLabel.Text = ResourceHelper.Format<PartSearchDialog>(nameof(this._CountLabel) + ".Text", 0, 0);
        }

        #endregion

        #region Properties

        public DatabaseConnection Connection
        {
            get
            {
                return this._Connection;
            }

            set
            {
                this._Connection = value;

                // The title is rebuilt from the resource on every set, so setting the property
                // again replaces the quoted name rather than appending another.
                this.Text = ResourceHelper.Get<PartSearchDialog>("$this.Text");
                if (value != null)
                {
                    this.Text += string.Format(" \"{0}\"", value.Name);
                }
            }
        }

        public PathInformation[] PathRestriction
        {
            get
            {
                return this._PathRestriction;
            }

            set
            {
                if (value != null)
                {
                    // Duplicates and the root are removed, so [Root, /A, /A] becomes [/A]; a list
                    // holding only the root becomes an empty array, while null clears the
                    // restriction.
                    this._PathRestriction = value.Distinct().Where(p => !p.IsRoot).ToArray();
                }
                else
                {
                    this._PathRestriction = null;
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler<PathEventArgs> PathsDoubleClicked;

        #endregion

        #region Methods

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this._ProgressBar.Visible = true;

            PartsOnlyInspectionPlanModel model = new PartsOnlyInspectionPlanModel(this._QualityDatabaseFactory);
            // Connect runs off the UI thread, and Invoke blocks the task until the error box is
            // closed, so the continuation runs only after that.
            Task.Run(() =>
            {
                try
                {
                    model.Connect(this.Connection, LoginRequestHandlerFactory.CreateFromControl(this));
                }
                catch (Exception ex)
                {
                    this._Dispatcher.Invoke(() => this.ShowError(ex));
                }
            })
                .ContinueWith(t =>
                {
                    // Exception is set only if the task faulted; GetBaseException unwraps the
                    // AggregateException.
                    if (t.Exception != null)
                    {
                        this.ShowError(t.Exception.GetBaseException());
                    }

                    this._ActiveFilter = new Filter();
                    this._Model = new FilteringInspectionPlanModel(model, this._ActiveFilter)
                    {
                        HideFilteredItems = true,
                        ShowPartsOnly = true,
                        PathRestrictions = this._PathRestriction
                    };

                    this._InspectionPlanTreeView.Model = this._Model;
                    // Nothing is filtered yet, so the same part count fills both placeholders of
                    // the label.
                    int partCount = this._Model.EnumerateDescendants(PathInformation.Root, EnumerationMode.OnlyParts).Count();

                    this._ProgressBar.Visible = false;
                    this._CountLabel.Text = ResourceHelper.Format<PartSearchDialog>(nameof(this._CountLabel) + ".Text", partCount.ToString("N0"), partCount.ToString("N0"));
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Disables searching and the tree, then reports the inner exception's message if there is
        /// one, otherwise the exception's own.
        /// </summary>
        private void ShowError(Exception ex)
        {
            this._SearchComboBox.Enabled = false;
            this._ProgressBar.Visible = false;
            this._InspectionPlanTreeView.IsEnabled = false;

            string message = $"{ResourceHelper.Get<QdbResources>("OperationFailed")}{Environment.NewLine}{Environment.NewLine}{(ex.InnerException != null ? ex.InnerException.Message : ex.Message)}";

            // With no window handle, or once disposed, the form cannot own the message box, so it
            // is shown without an owner.
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                MessageBox.Show(message, ResourceHelper.Get<QdbResources>("SearchPartsCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(this, message, ResourceHelper.Get<QdbResources>("SearchPartsCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SearchTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the search run once for each start of the timer.
            this._SearchTimer.Stop();

            // Text typed before loading finishes is not applied until the text changes again.
            if (this._Model != null)
            {
                string searchText = this._SearchComboBox.Text;
                // A pattern without '*' is wrapped, so "bolt" becomes "*bolt*"; "bo*" stays as
                // typed; empty text becomes "**".
                if (searchText.IndexOf('*') < 0)
                {
                    searchText = new StringBuilder("*").Append(this._SearchComboBox.Text).Append("*").ToString();
                }

                this._ActiveFilter.CharacteristicName = searchText;

                var descendants = this._Model.EnumerateDescendants(PathInformation.Root).ToArray();

                var matchingCharacteristics = descendants.Where(i => (this._ActiveFilter.IsDirectMatch(i))).ToArray();
                var matchingPaths = matchingCharacteristics.Select(i => i.Path).ToArray();

                this._InspectionPlanTreeView.HighlightedPaths = null;
                this._InspectionPlanTreeView.ExpandedPaths = null;
                // When every item matches, such as with empty text, nothing is highlighted and
                // only the root is expanded.
                if (descendants.Length == matchingPaths.Length)
                {
                    this._InspectionPlanTreeView.ExpandPaths(new[] { PathInformation.Root }, false);
                }
                else
                {
                    this._InspectionPlanTreeView.HighlightedPaths = matchingPaths;
                    this._InspectionPlanTreeView.ExpandPaths(matchingPaths, false, true);
                }

                // The label shows the total item count first and the match count second.
                this._CountLabel.Text = ResourceHelper.Format<PartSearchDialog>(nameof(this._CountLabel) + ".Text", descendants.Length.ToString("N0"), matchingPaths.Length.ToString("N0"));
            }
        }

        private void SearchComboBox_TextChanged(object sender, EventArgs e)
        {
            this._SearchTimer.Start();
        }

        private void SearchComboBox_Leave(object sender, EventArgs e)
        {
            // Only non-empty text not already in the list is added, at the end.
            if (!string.IsNullOrEmpty(this._SearchComboBox.Text) && !_SearchHistory.Contains(this._SearchComboBox.Text))
            {
                _SearchHistory.Add(this._SearchComboBox.Text);
            }

            // Entries beyond 20 are dropped from the end of the list.
            while (_SearchHistory.Count > 20)
            {
                _SearchHistory.RemoveAt(_SearchHistory.Count - 1);
            }

            this._SearchComboBox.Items.Clear();
            this._SearchComboBox.Items.AddRange(_SearchHistory.Select(s => (object)s).ToArray());
        }

        private void InspectionPlanTreeView_ItemDoubleClickEvent(object sender, EventArgs e)
        {
            if (this.PathsDoubleClicked != null)
            {
                this.PathsDoubleClicked(this, new PathEventArgs(this._InspectionPlanTreeView.SelectedPaths));
            }
        }

        #endregion

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PartSearchDialog));
            this._ImageList = new System.Windows.Forms.ImageList(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this._SearchComboBox = new System.Windows.Forms.ComboBox();
            this._CloseBbutton = new System.Windows.Forms.Button();
            this._CloseButton = new System.Windows.Forms.Button();
            this._ProgressBar = new System.Windows.Forms.ProgressBar();
            this._ElementHost = new System.Windows.Forms.Integration.ElementHost();
            this._InspectionPlanTreeView = new Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy.InspectionPlanTreeView();
            this._CountLabel = new System.Windows.Forms.Label();
            this._SearchTimer = new System.Windows.Forms.Timer(this.components);
            this._ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // _ImageList
            // 
            this._ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ImageList.ImageStream")));
            this._ImageList.TransparentColor = System.Drawing.Color.Transparent;
            this._ImageList.Images.SetKeyName(0, "Part.png");
            this._ImageList.Images.SetKeyName(1, "CadCharacteristic.png");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _SearchComboBox
            // 
            resources.ApplyResources(this._SearchComboBox, "_SearchComboBox");
            this._SearchComboBox.FormattingEnabled = true;
            this._SearchComboBox.Name = "_SearchComboBox";
            this._ToolTip.SetToolTip(this._SearchComboBox, resources.GetString("_SearchComboBox.ToolTip"));
            this._SearchComboBox.TextChanged += new System.EventHandler(this.SearchComboBox_TextChanged);
            this._SearchComboBox.Leave += new System.EventHandler(this.SearchComboBox_Leave);
            // 
            // _CloseBbutton
            // 
            resources.ApplyResources(this._CloseBbutton, "_CloseBbutton");
            this._CloseBbutton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CloseBbutton.Name = "_CloseBbutton";
            this._CloseBbutton.UseVisualStyleBackColor = true;
            // 
            // _CloseButton
            // 
            resources.ApplyResources(this._CloseButton, "_CloseButton");
            this._CloseButton.Name = "_CloseButton";
            this._CloseButton.UseVisualStyleBackColor = true;
            // 
            // _ProgressBar
            // 
            resources.ApplyResources(this._ProgressBar, "_ProgressBar");
            this._ProgressBar.Name = "_ProgressBar";
            this._ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // _ElementHost
            // 
            resources.ApplyResources(this._ElementHost, "_ElementHost");
            this._ElementHost.Name = "_ElementHost";
            this._ToolTip.SetToolTip(this._ElementHost, resources.GetString("_ElementHost.ToolTip"));
            this._ElementHost.Child = this._InspectionPlanTreeView;
            // 
            // _CountLabel
            // 
            resources.ApplyResources(this._CountLabel, "_CountLabel");
            this._CountLabel.Name = "_CountLabel";
            // 
            // _SearchTimer
            // 
            this._SearchTimer.Interval = 250;
            this._SearchTimer.Tick += new System.EventHandler(this.SearchTimer_Tick);
            // 
            // PartSearchDialog
            // 
            this.AcceptButton = this._CloseBbutton;
            this.CancelButton = this._CloseBbutton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._ProgressBar);
            this.Controls.Add(this._CountLabel);
            this.Controls.Add(this._SearchComboBox);
            this.Controls.Add(this._CloseBbutton);
            this.Controls.Add(this._ElementHost);
            this.Controls.Add(this.label2);
            this.Name = "PartSearchDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox _SearchComboBox;
        private System.Windows.Forms.Button _CloseBbutton;
        private System.Windows.Forms.Button _CloseButton;
        private System.Windows.Forms.ProgressBar _ProgressBar;
        private System.Windows.Forms.ImageList _ImageList;
        private System.Windows.Forms.Integration.ElementHost _ElementHost;
        private Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy.InspectionPlanTreeView _InspectionPlanTreeView;
        private System.Windows.Forms.Label _CountLabel;
        private System.Windows.Forms.Timer _SearchTimer;
        private ToolTip _ToolTip;
    }
}
