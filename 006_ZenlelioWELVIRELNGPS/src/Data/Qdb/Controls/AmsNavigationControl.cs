/*
 * Shows a strip of toggle buttons for the current page: one fixed page-criteria button, then one
 * colored button per AMS layer available on the selected page. The strip is rebuilt in UpdateUI
 * whenever the provider, the search criteria or mode, or the selected page or layer changes.
 * Checking a button updates the mode label and button widths, writes the layer back to the page
 * selection service and raises Changed. A 100 ms timer polls the cursor: hovering the strip
 * highlights the elements of every available layer, and leaving it restores the selected layer's
 * highlight through AmsElementHighlighter. Buttons also start a drag of the layer ID, open a
 * context menu that assigns the layer to selected elements, and, on double click in design mode,
 * open a layer collection dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Label = System.Windows.Controls.Label;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.PageSelection;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Padding = System.Windows.Forms.Padding;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls {
	/// <summary>
	/// Displays information about the AmsLayer of the selected page
	/// </summary>
	public class AmsNavigationControl : UserControl {
		#region private members...

		/// <summary>
		/// Supplies the search criteria manager, report and favorites; the Provider setter moves
		/// its event subscriptions, and Dispose removes them.
		/// </summary>
		private DataProvider _DataProvider;
		/// <summary>
		/// Layer of the checked button, or null while the page-criteria button is checked; only
		/// CheckedChanged assigns it.
		/// </summary>
		private AmsLayer _Selected;
        /// <summary>
        /// Cursor-over state from the previous timer tick, so highlighting changes only when the
        /// cursor enters or leaves the strip, not on every tick.
        /// </summary>
        private bool _IsMouseOver = false;
        /// <summary>
        /// Position of a left press on a button; null means no drag may start. Each mouse down
        /// clears it, and leaving the strip clears it too.
        /// </summary>
        private Point? _MouseDownPoint = null;
		/// <summary>
		/// Set once a drag begins, so leaving the strip during the drag does not overwrite the
		/// highlight.
		/// </summary>
		private bool _DragDropStarted = false;
	    /// <summary>
	    /// Kept as the DataContext of the hosted WPF view rather than in a field, so replacing it
	    /// rebinds the view directly.
	    /// </summary>
	    private FavoriteManagementViewModel FavoriteManagementViewModel
	    {
	        get => _FavoriteManagementView.DataContext as FavoriteManagementViewModel;
	        set => _FavoriteManagementView.DataContext = value;
	    }

		private bool _EnableAms = true;
		/// <summary>
		/// False while UpdateUI rebuilds the buttons, so programmatic checking updates _Selected
		/// but does not write back to the selection service or raise Changed.
		/// </summary>
		private bool _EnableEvents = true;
		private IPageSelectionService _PageSelectionService;

		#endregion

		#region construction and destruction...

		public AmsNavigationControl() {
			InitializeComponent();
			// Polling period for the hover check; OnLoad enables the timer only outside design
			// mode.
			_HighlightTimer.Interval = 100;
			_HighlightTimer.Tick += Timer_Tick;
			_HighlightTimer.Enabled = false;
		}

		#endregion

		#region public properties...

		/// <summary>
		/// Assigning the same instance does nothing; otherwise handlers move from the old provider
		/// to the new one before the strip is rebuilt.
		/// </summary>
		public DataProvider Provider {
			get { return _DataProvider; }
			set {
				if (_DataProvider != value) {
					if (_DataProvider != null) {
						_DataProvider.SearchCriteriaManager.PropertyChanged -= DataProviderPropertyChanged;
						_DataProvider.SearchCriteriaManager.SearchCriteriaChanged -= SearchCriteriaManager_SearchCriteriaChanged;
						_DataProvider.Initialized -= OnInspectionPlanModelInitializationFinished;
					}

					_DataProvider = value;

					if (_DataProvider != null) {
						_DataProvider.SearchCriteriaManager.PropertyChanged += DataProviderPropertyChanged;
						_DataProvider.SearchCriteriaManager.SearchCriteriaChanged += SearchCriteriaManager_SearchCriteriaChanged;
						_DataProvider.Initialized += OnInspectionPlanModelInitializationFinished;
					}

					UpdateUI();
				}
			}
		}

        /// <summary>
        /// Unlike Provider, assigning a service does not rebuild the strip; the buttons refresh on
        /// its next SelectedPage or SelectedLayer change, or on another trigger.
        /// </summary>
        public IPageSelectionService PageSelectionService
        {
            get { return _PageSelectionService; }
            set
            {
                if (_PageSelectionService != null)
                {
                    _PageSelectionService.PropertyChanged -= PageSelectionService_PropertyChanged;
                }
                _PageSelectionService = value;
                if (_PageSelectionService != null)
                {
                    _PageSelectionService.PropertyChanged += PageSelectionService_PropertyChanged;
                }
            }
        }

	    private void PageSelectionService_PropertyChanged(object sender, PropertyChangedEventArgs e)
	    {
	        if ((e.PropertyName == nameof(IPageSelectionService.SelectedPage)) ||
	            (e.PropertyName == nameof(IPageSelectionService.SelectedLayer)))
	        {
	            UpdateUI();
	            // UpdateUI checks the service's layer with events disabled, so _Selected already
	            // matches it when the highlight is refreshed here.
	            HighlightAmsElements(_Selected is null ? null : new AmsID[] { _Selected.ID });
	        }
	    }

        public Element.Element[] SelectedElements { get; set; }

		public Action<string, UndoRedoHint> PreActionHandler { get; set; }

		public Action<string, bool> PostActionHandler { get; set; }

		public AmsElementHighlighter AmsElementHighlighter { get; set; }

		public EventHandler Changed { get; set; }

		/// <summary>
		/// Does not assign _Selected itself; it checks the button whose Tag equals the value and
		/// lets CheckedChanged do the rest. Null matches the page-criteria button, whose Tag the
		/// designer leaves unset. An unknown layer changes nothing.
		/// </summary>
		public AmsLayer Selected {
			get { return _Selected; }
			set {
				var firstRadioButton = _ElementCriteriaFlowPanel.Controls.OfType<RadioButton>().FirstOrDefault(r => Equals(r.Tag, value));
				if (firstRadioButton != null) {
					firstRadioButton.Checked = true;
				}
			}
		}

		public bool EnableAms {
			get { return _EnableAms; }
			set {
				if (_EnableAms != value) {
					// Hiding the AMS panel also moves the selection back to the page-criteria
					// button.
					_AmsPanel.Visible = _EnableAms = value;
					if (!_EnableAms && Selected != null)
						Selected = null;
				}
			}
		}

		#endregion

		#region protected methods...

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

			// The timer starts only at load outside design mode; the designer creates it disabled.
			if (!DesignMode)
				_HighlightTimer.Enabled = true;
		}

		#endregion

		#region private methods...

		private void UpdateUI() {
			// Stopped so the hover poll does not run on half-built buttons; it restarts only if
			// the strip ends up visible.
			_HighlightTimer.Stop();
			_EnableEvents = false;
			var updateHighlighting = false;

			_ElementCriteriaFlowPanel.SuspendLayout();
			SuspendLayout();

			// Index 0 is the designer's page-criteria button and is kept. Layer buttons are
			// removed from the end, and their handlers are detached first.
			while (_ElementCriteriaFlowPanel.Controls.Count > 1) {
				var button = (RadioButton)_ElementCriteriaFlowPanel.Controls[_ElementCriteriaFlowPanel.Controls.Count - 1];

				button.CheckedChanged -= CheckedChanged;
				button.MouseDown -= RadioButton_MouseDown;
				button.MouseMove -= RadioButton_MouseMove;
				_ElementCriteriaFlowPanel.Controls.Remove(button);
			}

			_ToolTip.RemoveAll();
			_ToolTip.SetToolTip(_PageCriteriaRadioButton, ResourceHelper.Get<QdbResources>("MeasurementSelection"));
			_SearchCriteriaModeLabel.Text = Provider?.SearchCriteriaManager.SearchCriteriaMode == MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly ? ResourceHelper.Get<QdbResources>("SearchCriteriaMode_AllPages") : ResourceHelper.Get<QdbResources>("SearchCriteriaMode_CurrentPage");
			// The strip is hidden when there is no provider, no selection service, or the page has
			// no layers.
			if (Provider is null || _PageSelectionService is null || Provider.SearchCriteriaManager.GetAvailableAmsLayers(_PageSelectionService.SelectedPage).IsEmpty())
				_ElementCriteriaFlowPanel.Visible = false;
			else {
				// Falls back to the page-criteria button when the service's SelectedLayer is not
				// among this page's layers.
				var selectedButton = _PageCriteriaRadioButton;
				foreach (AmsLayer layerConfig in Provider.SearchCriteriaManager.GetAvailableAmsLayers(_PageSelectionService.SelectedPage).OrderBy(e => e.SortIndex)) {
					var radioButton = new RadioButton {
						AutoCheck = true,
						Appearance = Appearance.Button,
						Tag = layerConfig,
						BackColor = layerConfig.Color.ConvertColor(),
						UseVisualStyleBackColor = false,
						Size = new Size(22, 22),
						Padding = new Padding(0),
						Margin = new Padding(1)
					};
					radioButton.CheckedChanged += CheckedChanged;
					radioButton.MouseDown += RadioButton_MouseDown;
					radioButton.MouseMove += RadioButton_MouseMove;

					_ToolTip.SetToolTip(radioButton, ResourceHelper.Format<QdbResources>("ActiveAms", layerConfig.Name));
					_ElementCriteriaFlowPanel.Controls.Add(radioButton);

					if (Equals(PageSelectionService.SelectedLayer, layerConfig))
						selectedButton = radioButton;
				}
				_ElementCriteriaFlowPanel.Visible = true;
				// Fires CheckedChanged while _EnableEvents is false, so _Selected and the
				// highlight follow the service without writing back to it.
				selectedButton.Checked = true;
				updateHighlighting = true;
			}

			_ElementCriteriaFlowPanel.ResumeLayout();
			ResumeLayout();
			_EnableEvents = true;

			if (updateHighlighting)
				_HighlightTimer.Start();

			// Runs on every rebuild, so the favorites view model is replaced each time.
			InstantiateViewModels();
		}

		private void RadioButton_MouseMove(object sender, MouseEventArgs e) {
			// A drag starts only after a left press on a button followed by movement beyond the
			// system drag size.
			if (sender is RadioButton rb && e.Button == MouseButtons.Left && _MouseDownPoint.HasValue && CheckDragDropDistance(new Point(e.X, e.Y))) {
				var layerConfig = rb.Tag as AmsLayer;
				var obj = new System.Windows.Forms.DataObject();
				// The payload holds two strings: the apply-text, then the layer ID, or the empty
				// LinkID for the page-criteria button.
				obj.SetData("AmsDescriptionID", true, new[]
				{
					GetApplyToElementInfoText(layerConfig),
					layerConfig?.ID.ToInvariantString() ?? LinkID.Empty.ToString()
				});
				_DragDropStarted = true;
				// Uses WPF drag-and-drop with a throwaway Label as the source and allows only the
				// Link effect.
				System.Windows.DragDrop.DoDragDrop(new Label(), obj, System.Windows.DragDropEffects.Link);
			}
		}

        private bool CheckDragDropDistance(Point pt)
        {
            // For example, with a drag size of 4 by 4 and a press at (10,10), moving to (15,11)
            // starts a drag because 5 > 4; moving to (13,13) does not.
            return System.Math.Abs(pt.X - _MouseDownPoint.Value.X) > SystemInformation.DragSize.Width ||
                   System.Math.Abs(pt.Y - _MouseDownPoint.Value.Y) > SystemInformation.DragSize.Height;
        }
		
		private void CheckedChanged(object sender, EventArgs e) {
			// Radio buttons raise CheckedChanged on uncheck as well, so only the newly checked
			// button is handled.
			if (!(sender is RadioButton radioButton) || !radioButton.Checked || Provider is null) return;

			_Selected = radioButton.Tag is AmsLayer ? (AmsLayer)radioButton.Tag : null;
			if (_Selected != null)
				_SearchCriteriaModeLabel.Text = _ToolTip.GetToolTip(radioButton);
			else {
				_SearchCriteriaModeLabel.Text = Provider.SearchCriteriaManager.SearchCriteriaMode == MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly ? ResourceHelper.Get<QdbResources>("SearchCriteriaMode_AllPages") : ResourceHelper.Get<QdbResources>("SearchCriteriaMode_CurrentPage");
			}


			// The checked button widens to 50 px and the others stay 22 px square.
			foreach (var button in _ElementCriteriaFlowPanel.Controls.OfType<RadioButton>())
				button.Size = new Size(button.Checked ? 50 : 22, 22);

			if (_DataProvider != null) {
				HighlightAmsElements(Selected != null ? new AmsID[] { Selected.ID } : null);
				if (_EnableEvents) {
					// The handler is detached while SelectedLayer is set, so the service's
					// notification does not re-enter UpdateUI and rebuild the buttons mid-handler.
					PageSelectionService.PropertyChanged -= PageSelectionService_PropertyChanged;
					PageSelectionService.SelectedLayer = _Selected;
					PageSelectionService.PropertyChanged += PageSelectionService_PropertyChanged;
					OnChanged(this, EventArgs.Empty);
				}
			}
		}

		private void OnInspectionPlanModelInitializationFinished(object sender, EventArgs e) {
			InstantiateViewModels();
		}

		/// <summary>
		/// The old view model is cleaned up before being replaced. A new one is created only while
		/// the inspection plan service is connected; otherwise null clears the view's DataContext.
		/// </summary>
		private void InstantiateViewModels() {
		    FavoriteManagementViewModel?.Cleanup();
            if (_DataProvider != null && _DataProvider.InspectionPlanService.IsConnected)
			{
			    FavoriteManagementViewModel = new FavoriteManagementViewModel(_DataProvider.FavoriteManager, _PageSelectionService,
			        _DataProvider.InspectionPlanService, _DataProvider.SearchCriteriaManager, false, false);
			} else
			{
			    FavoriteManagementViewModel = null;
			}
		}

		private void OnChanged(object sender, EventArgs e) {
			Changed?.Invoke(this, EventArgs.Empty);
		}

		private void DataProviderPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == nameof(SearchCriteriaManager.SearchCriteriaMode)) {
				UpdateUI();
				HighlightAmsElements(Selected != null ? new AmsID[] { Selected.ID } : null);
			}
		}

		private void SearchCriteriaManager_SearchCriteriaChanged(object sender, SearchCriteriaChangedEventArgs e) {
			UpdateUI();
			HighlightAmsElements(Selected != null ? new AmsID[] { Selected.ID } : null);
		}

		/// <summary>
		/// The timer stops itself and restarts only while the control is visible, not in design
		/// mode and has a provider; otherwise polling stays off until UpdateUI restarts it.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e) {
			_HighlightTimer.Stop();

			if (Visible && !DesignMode && Provider != null) {
				var p = _ElementCriteriaFlowPanel.PointToClient(Cursor.Position);
				if (_ElementCriteriaFlowPanel.ClientRectangle.Contains(p)) {
					if (!_IsMouseOver) {
						_ElementCriteriaFlowPanel.BackColor = SystemColors.InactiveBorder;
						// On entering the strip, the elements of every layer available on the page
						// are highlighted.
						HighlightAmsElements(_DataProvider.SearchCriteriaManager.GetAvailableAmsLayers(_PageSelectionService.SelectedPage).Select(c => c.ID).ToArray());
					}
					_IsMouseOver = true;
				} else {
					if (_IsMouseOver) {
						_ElementCriteriaFlowPanel.BackColor = SystemColors.ControlLightLight;
						// After a drag, the highlight is left unchanged, and both drag fields are
						// reset.
						if (!_DragDropStarted)
							HighlightAmsElements(Selected != null ? new AmsID[] { Selected.ID } : null);
                        _MouseDownPoint = null;
						_DragDropStarted = false;
					}
					_IsMouseOver = false;
				}
				_HighlightTimer.Start();
			}
		}

		private void RadioButton_MouseDown(object sender, MouseEventArgs e) {
            // Cleared first, so a right click or a stale press cannot later start a drag.
            _MouseDownPoint = null;
            // A right click shows the menu below the button only when both handlers are set and
            // elements are selected; the item's Tag carries the layer to the click handler.
            if (e.Button == MouseButtons.Right && PreActionHandler != null && PostActionHandler != null && SelectedElements?.Length > 0) {
                var radioButton = (RadioButton)sender;
                var layerConfig = radioButton.Tag as AmsLayer;
                if (SelectedElements.Length > 0) {
                    _ApplyToSelectedElementsToolStripMenuItem.Text = GetApplyToElementInfoText(layerConfig);
                    _ApplyToSelectedElementsToolStripMenuItem.Tag = radioButton.Tag;
                    _ContextMenuStrip.Show(radioButton.PointToScreen(new Point(0, radioButton.Height)));
                    return;
                }
            } else if (e.Button == MouseButtons.Left) {
                _MouseDownPoint = new Point(e.X, e.Y);
				// A double click with a layer selected, while the report is in design mode, opens
				// the dialog; its Changed events are forwarded only while it is open.
				if (e.Clicks > 1 && _Selected != null && Provider.Report.DesignMode) {
					using (var dialog = new AmsLayerCollectionDialog()) {
						dialog.Initialize(Provider.SearchCriteriaManager, _PageSelectionService);
						dialog.Changed += OnChanged;
						dialog.ShowDialog(this);
						dialog.Changed -= OnChanged;
					}
				}
            }
		}

        /// <summary>
        /// A null config means the page-criteria button: its text depends on the search mode (all
        /// pages or current page), and the result is inserted into the SetCostumSearchCriteria
        /// format.
        /// </summary>
        private string GetApplyToElementInfoText(AmsLayer config) {
            string message = "";
            if (config != null) {
                message = config.Name;
            } else {
                if (Provider.SearchCriteriaManager.SearchCriteriaMode == MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly) {
                    message = ResourceHelper.Format<Resources.Report>(nameof(Resources.Report.AllPages));
                } else {
                    message = ResourceHelper.Format<Resources.Report>(nameof(Resources.Report.CurrentPage));
                }
            }
            return ResourceHelper.Format<Resources.Report>(nameof(Resources.Report.SetCostumSearchCriteria), message);
        }

        /// <summary>
        /// Wrapped in the Pre and Post handlers as one single-elements action. Elements without a
        /// DataBinding are skipped, and the page-criteria button assigns AmsID.Empty.
        /// </summary>
        private void ApplyToSelectedElementsToolStripMenuItem_Click(object sender, EventArgs e) {
            if (PreActionHandler != null && PostActionHandler != null && SelectedElements?.Length > 0) {
                var config = _ApplyToSelectedElementsToolStripMenuItem.Tag as AmsLayer;
                var actionText = _ApplyToSelectedElementsToolStripMenuItem.Text;
                PreActionHandler(actionText, UndoRedoHint.SingleElements);
                foreach (var element in SelectedElements.Where(el => el.DataBinding != null)) {
                    element.DataBinding.AmsID = config?.ID??AmsID.Empty;
                }
                PostActionHandler(actionText, true);
            }
        }

		/// <summary>
		/// Builds a layer-to-elements bag holding, for each requested ID found among the page's
		/// layers, the page elements bound to that ID. Unknown IDs, a null list or no selected page
		/// yield an empty bag, which is still raised. Nothing is raised without a listener.
		/// </summary>
		private void HighlightAmsElements(AmsID[] layerIds)
		{
			if (_DataProvider is null || AmsElementHighlighter is null || !AmsElementHighlighter.HasListener)
				return;

			var highlightingBag = new MultiDictionary<AmsLayer, Zenlelio.WELVIREL.NGPS.Element.Element>();
			if (layerIds != null)
			{
				if (PageSelectionService?.SelectedPage != null)
				{
					foreach (var id in layerIds)
					{
						AmsLayer config = _DataProvider.SearchCriteriaManager.GetAvailableAmsLayers(_PageSelectionService.SelectedPage).SingleOrDefault(d => d.ID == id);

						if (config != null)
						{
							highlightingBag.AddRange(config, ElementFinder.FindAll(PageSelectionService.SelectedPage, false).Where(e => e.DataBinding.AmsID == config.ID));
						}
					}
				}

			}
			AmsElementHighlighter.RaiseEvent(highlightingBag);
		}

		/// <summary>
		/// Provider handlers are removed even when disposing is false.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (_DataProvider != null) {
				_DataProvider.SearchCriteriaManager.PropertyChanged -= DataProviderPropertyChanged;
				_DataProvider.SearchCriteriaManager.SearchCriteriaChanged -= SearchCriteriaManager_SearchCriteriaChanged;
				_DataProvider.Initialized -= OnInspectionPlanModelInitializationFinished;
			}
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Designer generated code

		/// <summary>
		/// Creates the page-criteria button as the first child of the flow panel, which UpdateUI
		/// relies on, and wires it to the same three handlers as the layer buttons.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AmsNavigationControl));
			this._ElementCriteriaFlowPanel = new System.Windows.Forms.FlowLayoutPanel();
			this._PageCriteriaRadioButton = new System.Windows.Forms.RadioButton();
			this._ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this._AmsPanel = new System.Windows.Forms.Panel();
			this._ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._ApplyToSelectedElementsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._HighlightTimer = new System.Windows.Forms.Timer(this.components);
			this._SearchCriteriaPanel = new System.Windows.Forms.Panel();
			this._SearchCriteriaModeLabel = new System.Windows.Forms.Label();
			this._Header = new global::Zenlelio.WELVIREL.Controls.HeaderGroupBox();
			this._SearchCriteriaFavoriteHost = new System.Windows.Forms.Integration.ElementHost();
			this._FavoriteManagementView = new Zenlelio.WELVIREL.NGPS.Controls.Views.FavoriteManagementView();
			this._ElementCriteriaFlowPanel.SuspendLayout();
			this._AmsPanel.SuspendLayout();
			this._ContextMenuStrip.SuspendLayout();
			this._SearchCriteriaPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _ElementCriteriaFlowPanel
			// 
			resources.ApplyResources(this._ElementCriteriaFlowPanel, "_ElementCriteriaFlowPanel");
			this._ElementCriteriaFlowPanel.Controls.Add(this._PageCriteriaRadioButton);
			this._ElementCriteriaFlowPanel.Name = "_ElementCriteriaFlowPanel";
			// 
			// _PageCriteriaRadioButton
			// 
			resources.ApplyResources(this._PageCriteriaRadioButton, "_PageCriteriaRadioButton");
			this._PageCriteriaRadioButton.BackColor = System.Drawing.Color.White;
			this._PageCriteriaRadioButton.Name = "_PageCriteriaRadioButton";
			this._PageCriteriaRadioButton.TabStop = true;
			this._PageCriteriaRadioButton.UseVisualStyleBackColor = false;
			this._PageCriteriaRadioButton.CheckedChanged += new System.EventHandler(this.CheckedChanged);
			this._PageCriteriaRadioButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseDown);
			this._PageCriteriaRadioButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RadioButton_MouseMove);
			// 
			// _ToolTip
			// 
			this._ToolTip.AutoPopDelay = 5000;
			this._ToolTip.InitialDelay = 50;
			this._ToolTip.ReshowDelay = 100;
			// 
			// _AmsPanel
			// 
			resources.ApplyResources(this._AmsPanel, "_AmsPanel");
			this._AmsPanel.Controls.Add(this._ElementCriteriaFlowPanel);
			this._AmsPanel.Name = "_AmsPanel";
			// 
			// _ContextMenuStrip
			// 
			this._ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._ApplyToSelectedElementsToolStripMenuItem});
			this._ContextMenuStrip.Name = "_ContextMenuStrip";
			resources.ApplyResources(this._ContextMenuStrip, "_ContextMenuStrip");
			// 
			// _ApplyToSelectedElementsToolStripMenuItem
			// 
			resources.ApplyResources(this._ApplyToSelectedElementsToolStripMenuItem, "_ApplyToSelectedElementsToolStripMenuItem");
			this._ApplyToSelectedElementsToolStripMenuItem.Name = "_ApplyToSelectedElementsToolStripMenuItem";
			this._ApplyToSelectedElementsToolStripMenuItem.Click += new System.EventHandler(this.ApplyToSelectedElementsToolStripMenuItem_Click);
			// 
			// _SearchCriteriaPanel
			// 
			resources.ApplyResources(this._SearchCriteriaPanel, "_SearchCriteriaPanel");
			this._SearchCriteriaPanel.Controls.Add(this._SearchCriteriaModeLabel);
			this._SearchCriteriaPanel.Controls.Add(this._SearchCriteriaFavoriteHost);
			this._SearchCriteriaPanel.Name = "_SearchCriteriaPanel";
			// 
			// _SearchCriteriaModeLabel
			// 
			resources.ApplyResources(this._SearchCriteriaModeLabel, "_SearchCriteriaModeLabel");
			this._SearchCriteriaModeLabel.Name = "_SearchCriteriaModeLabel";
			// 
			// _Header
			// 
			this._Header.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this._Header, "_Header");
			this._Header.ForeColor = System.Drawing.SystemColors.ActiveBorder;
			this._Header.Name = "_Header";
			this._Header.TabStop = false;
			// 
			// _SearchCriteriaFavoriteHost
			// 
			resources.ApplyResources(this._SearchCriteriaFavoriteHost, "_SearchCriteriaFavoriteHost");
			this._SearchCriteriaFavoriteHost.Name = "_SearchCriteriaFavoriteHost";
			this._SearchCriteriaFavoriteHost.Child = this._FavoriteManagementView;
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this._Header);
			this.Controls.Add(this._SearchCriteriaPanel);
			this.Controls.Add(this._AmsPanel);
			this.Name = "AmsNavigationControl";
			this._ElementCriteriaFlowPanel.ResumeLayout(false);
			this._AmsPanel.ResumeLayout(false);
			this._AmsPanel.PerformLayout();
			this._ContextMenuStrip.ResumeLayout(false);
			this._SearchCriteriaPanel.ResumeLayout(false);
			this._SearchCriteriaPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.FlowLayoutPanel _ElementCriteriaFlowPanel;
		private System.Windows.Forms.RadioButton _PageCriteriaRadioButton;
		private System.Windows.Forms.ToolTip _ToolTip;
		private System.Windows.Forms.Timer _HighlightTimer;
		private System.Windows.Forms.Panel _AmsPanel;
		private System.Windows.Forms.ContextMenuStrip _ContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem _ApplyToSelectedElementsToolStripMenuItem;
        private System.Windows.Forms.Panel _SearchCriteriaPanel;
        private System.Windows.Forms.Label _SearchCriteriaModeLabel;
        private global::Zenlelio.WELVIREL.Controls.HeaderGroupBox _Header;
        private System.Windows.Forms.Integration.ElementHost _SearchCriteriaFavoriteHost;
        private Zenlelio.WELVIREL.NGPS.Controls.Views.FavoriteManagementView _FavoriteManagementView;

        #endregion Designer generated code
    }
}
