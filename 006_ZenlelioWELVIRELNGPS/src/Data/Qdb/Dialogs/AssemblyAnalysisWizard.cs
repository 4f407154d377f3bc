/*
 * Lets the user edit the assembly-analysis part of a search criteria description in a Windows
 * Forms dialog. The owner constructs it with an inspection plan model and a service, then calls
 * Initialize, which restores the radio buttons, checked tree paths and grouping condition from the
 * description. The OK button's click writes the choices back into that same description object,
 * including a text summary built by CreateValueText. A WPF inspection plan tree and a WPF filter
 * condition view sit inside ElementHost controls. The dialog also supplies sample values to the
 * filter view model, offering only values that occur more than once across the checked paths.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
  using System;
  using System.Linq;
  using System.Text;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Forms;
  using System.Windows.Forms.Integration;
  using System.Globalization;
  using System.Collections.Generic;
  using Zenlelio.WELVIREL.Controls;
  using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
  using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
  using Zenlelio.WELVIREL.NGPS.Globals;
  using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
  using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views;
  using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
  using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
  using Common;
  using PiWeb.Common.Localization;
  using PiWeb.Common.Strings;
  using PiWeb.Api.Common.Data;
  using Operation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation;

  /// <summary>
  /// A wizard to create an <see cref="AssemblyAnalysisConfig"/>.
  /// </summary>
  public class AssemblyAnalysisWizard : Form, ISampleValueService
  {
    private readonly AbstractInspectionPlanModel _InspectionPlanModel;
    private readonly IInspectionPlanService _InspectionPlanService;

    private System.ComponentModel.IContainer components;
    private Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy.InspectionPlanTreeView _AssemblyAnalysisTreeView;
    private System.Windows.Forms.Button _OkButton;
    private System.Windows.Forms.Button _CancelButton;
    private System.Windows.Forms.ContextMenuStrip _ContextMenuStrip;
    private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _UncheckAllToolStripMenuItem;
    private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _ExpandAllToolStripMenuItem;
    private Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem _CollapseAllToolStripMenuItem;
    private ToolStripSeparator _ToolStripSeparator;
    private System.Windows.Forms.Label _XAxisLabel;
    private System.Windows.Forms.RadioButton _RbSeparation;
    private System.Windows.Forms.RadioButton _RbAssemblies;

    /// <summary>
    /// WPF view for the grouping condition; its DataContext is replaced with a fresh view model on
    /// each Initialize call.
    /// </summary>
    private readonly FilterConditionView _SpecificSelectionCriteriaView = new FilterConditionView();
    /// <summary>
    /// Delegate given to Initialize; it is awaited once per checked path to fetch that path's
    /// values for an attribute.
    /// </summary>
    private SampleValueHandler _SampleValueHandler;
    /// <summary>
    /// Optional per-key sort order for sample values; when null, values stay in fetch order.
    /// </summary>
    private Func<ushort, SampleValuesSortMode> _GetSampleValuesSortMode;
    private ElementHost _ElementHost;
    private ToolTip _ToolTip;
    private Panel panel1;
    private RadioButton _GroupByAttributeRadioButton;
    private RadioButton _GroupByOrderRadioButton;
    private ElementHost _CriteriaHost;
    /// <summary>
    /// Checked paths in the order the tree reported them checked, kept in step by
    /// AssemblyAnalysisTreeView_CheckedChanged; UpdateSelection copies this list, so that order is
    /// what reaches the saved config.
    /// </summary>
    private List<PathInformation> _SortedCheckedPaths = new List<PathInformation>();

    private FilterConditionViewModel _SpecificSelectionCriteriaViewModel;
    /// <summary>
    /// The description passed to Initialize; UpdateSelection changes this object in place rather
    /// than returning a new one.
    /// </summary>
    private ISearchCriteriaDescription _Value;

    /// <summary>
    /// Initializes a new instance of the <see cref="AssemblyAnalysisWizard"/> class.
    /// </summary>
    /// <param name="inspectionPlanModel">An instance of an <see cref="AbstractInspectionPlanModel"/>.</param>
    /// <param name="inspectionPlanService">An instance of an <see cref="IInspectionPlanService"/>.</param>
    public AssemblyAnalysisWizard(AbstractInspectionPlanModel inspectionPlanModel, IInspectionPlanService inspectionPlanService)
    {
      this._InspectionPlanModel = inspectionPlanModel ?? throw new ArgumentNullException(nameof(inspectionPlanModel));
      this._InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
      InitializeComponent();
      Globals.ApplyDefaultControlFont(this);
      // The tree view is a WPF element, so it is built in code and placed into _ElementHost below
      // instead of coming from the designer. Recursive checking and initial checking are turned
      // off.
      this._AssemblyAnalysisTreeView = new Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views.Legacy.InspectionPlanTreeView()
      {
        CheckRekursive = false,
        InitialChecked = false,
        ShowRawDataOverlays = false,
        ShowCheckBoxes = true
      };

      this._AssemblyAnalysisTreeView.CheckedChanged += this.AssemblyAnalysisTreeView_CheckedChanged;

      this._AssemblyAnalysisTreeView.Model = inspectionPlanModel;
      this._ElementHost.Child = this._AssemblyAnalysisTreeView;

      this._CriteriaHost.Child = this._SpecificSelectionCriteriaView;
    }

    /// <summary>
    /// Initializes the parametric search.
    /// </summary>
    /// <param name="sampleValues">The sample values.</param>
    /// <param name="searchCriteriaDescription">Describes the search criteria.</param>
    /// <param name="initialSeparationKey">The initial key of the attribute, that is used to group parts.</param>
    public void Initialize(SampleValueHandler sampleValues, ISearchCriteriaDescription searchCriteriaDescription, ushort initialSeparationKey, Func<ushort, SampleValuesSortMode> getSampleValuesSortMode)
    {
      // Every branch below reads Configuration or Catalogs from the service, so the dialog refuses
      // to start against a disconnected service.
      if (!this._InspectionPlanService.IsConnected)
      {
        throw new InvalidOperationException("InspectionPlanModel is null or not initialized!");
      }

      this._SampleValueHandler = sampleValues;
      this._GetSampleValuesSortMode = getSampleValuesSortMode;
      this._Value = searchCriteriaDescription;
      // The handler is detached while all nodes are unchecked, so the resulting uncheck events do
      // not touch _SortedCheckedPaths; the list is cleared explicitly further down instead.
      this._AssemblyAnalysisTreeView.CheckedChanged -= this.AssemblyAnalysisTreeView_CheckedChanged;
      this._AssemblyAnalysisTreeView.UncheckAllNodes();
      this._AssemblyAnalysisTreeView.CheckedChanged += this.AssemblyAnalysisTreeView_CheckedChanged;

      this._OkButton.Enabled = false;

      // Restores the x-axis and grouping radio buttons from a saved config; with none, the
      // defaults are Assemblies and grouping by attribute.
      if (this._Value.AssemblyAnalysis is not null)
      {
        this._RbAssemblies.Checked = this._Value.AssemblyAnalysis.XAxisType == AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Assemblies;
        this._RbSeparation.Checked = this._Value.AssemblyAnalysis.XAxisType == AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Separation;
        this._GroupByAttributeRadioButton.Checked = this._Value.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute;
        this._GroupByOrderRadioButton.Checked = this._Value.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByOrder;
      }
      else
      {
        this._RbAssemblies.Checked = true;
        this._GroupByAttributeRadioButton.Checked = true;
      }

      // Cleared before CheckNodes below re-checks the saved paths, so the handler rebuilds the
      // list from exactly those paths.
      this._SortedCheckedPaths.Clear();

      if (this._InspectionPlanService.Configuration is not null)
      {
        // Offers only visible measurement attributes, leaving out key 4 and the aggregated
        // measurement keys.
        var measurementAttributes = new List<AbstractAttributeDefinition>(this._InspectionPlanService.Configuration.MeasurementAttributes.Where(a => Common.VerifyConfiguration.IsVisible(a) &&
                                                                                                                                                           a.Key != 4 &&
                                                                                                                                                           !WellKnownKeys.Measurement.AggregatedMeasurementKeys.Contains(a.Key)));

        // Iterates backwards so RemoveAt does not shift entries that are still to be checked;
        // Float attribute definitions are removed.
        for (var i = measurementAttributes.Count - 1; i > -1; i--)
        {
          if (measurementAttributes[i] is AttributeDefinition { Type: AttributeType.Float })
            measurementAttributes.RemoveAt(i);
        }

        AttributeConditionDescription cond;
        // Picks the starting condition in three cases. A saved by-attribute config uses its
        // SeparationKey together with the saved operation and value, falling back to Equal and "".
        // Otherwise a saved specific selection uses its own definition key, operation and value.
        // Otherwise initialSeparationKey is used with Equal and "".
        if (this._Value.AssemblyAnalysis is not null && this._Value.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute)
          cond = AssemblyAnalysisWizard.GetSeparationCondition(this._InspectionPlanService, this._Value.AssemblyAnalysis.SeparationKey, this._Value.SpecificSelection is not null && this._Value.SpecificSelection.SpecificAttributeConditionSearch is not null ? this._Value.SpecificSelection.SpecificAttributeConditionSearch.Operation : Operation.Equal, this._Value.SpecificSelection is not null && this._Value.SpecificSelection.SpecificAttributeConditionSearch is not null ? this._Value.SpecificSelection.SpecificAttributeConditionSearch.Value : "");
        else if (this._Value.SpecificSelection is not null && this._Value.SpecificSelection.SpecificAttributeConditionSearch is not null)
          cond = AssemblyAnalysisWizard.GetSeparationCondition(this._InspectionPlanService, this._Value.SpecificSelection.SpecificAttributeConditionSearch.Definition.Key, this._Value.SpecificSelection.SpecificAttributeConditionSearch.Operation, this._Value.SpecificSelection.SpecificAttributeConditionSearch.Value);
        else
          cond = AssemblyAnalysisWizard.GetSeparationCondition(this._InspectionPlanService, initialSeparationKey, Operation.Equal, "");

        // The old view model is unhooked before it is replaced, so a view model from an earlier
        // Initialize call no longer triggers UpdateOKButton.
        if (this._SpecificSelectionCriteriaViewModel != null)
        {
          this._SpecificSelectionCriteriaViewModel.Changed -= this.SpecificSelectionCriteriaControl_Changed;
        }
        // The wizard passes itself as the ISampleValueService, which routes value lookups to
        // GetSampleValuesAsync and therefore to the checked tree paths.
        this._SpecificSelectionCriteriaViewModel = new FilterConditionViewModel(
          UpdateAttributeConditionDescription(cond),
          this._InspectionPlanModel,
          measurementAttributes.ToDictionary(a => a, _ => Entity.Value),
          this,
          null,
          false,
          true);

        this._SpecificSelectionCriteriaView.DataContext = this._SpecificSelectionCriteriaViewModel;

        this._SpecificSelectionCriteriaViewModel.Changed += this.SpecificSelectionCriteriaControl_Changed;

        if (this._Value.AssemblyAnalysis is not null)
        {
          // Checking the saved paths raises CheckedChanged with the handler attached again, which
          // refills _SortedCheckedPaths; the tree then expands to those paths and scrolls to the
          // first one.
          var checkedPaths = this._Value.AssemblyAnalysis.Paths.ToArray();
          this._AssemblyAnalysisTreeView.CheckNodes(checkedPaths);
          this._AssemblyAnalysisTreeView.ExpandPaths(checkedPaths, false, true);
          this._AssemblyAnalysisTreeView.ScrollFirstIntoView(checkedPaths);
        }

        // When Configuration is null, no view model is created and the OK button stays disabled
        // from the earlier assignment.
        this.UpdateOKButton();
      }
    }

    /// <summary>
    /// Returns null when the service is missing or disconnected; otherwise it builds a condition
    /// from the configuration's definition for key.
    /// </summary>
    private static AttributeConditionDescription GetSeparationCondition(IInspectionPlanService inspectionPlanService,
      ushort key,
      Operation operation,
      string value)
    {
      if (inspectionPlanService != null && inspectionPlanService.IsConnected)
      {
        return new AttributeConditionDescription(
          inspectionPlanService.Configuration.GetDefinition(key),
          operation,
          value);
      }

      return null;
    }

    private void UpdateOKButton()
    {
      // OK is allowed when grouping by order, or when the condition has a non-empty value. For
      // example, grouping by attribute with value "" leaves OK disabled, and typing "A1" enables
      // it.
      this._OkButton.Enabled = this._GroupByOrderRadioButton.Checked || !string.IsNullOrEmpty(this._SpecificSelectionCriteriaViewModel?.Model?.Value);
    }

    /// <summary>
    /// For each checked path, sorted by ToString and then Name, the values are fetched and counted
    /// by their Value string, and the first occurrence of each is kept. Only values seen more than
    /// once are returned. For example, if path P1 yields x and y and path P2 yields x, then x has a
    /// count of 2 and y a count of 1, so only x is returned. With no handler or no checked paths
    /// the result is empty.
    /// </summary>
    private async Task<SampleValue[]> SampleValueHandlerAsync(AbstractAttributeDefinition definition, bool extendResultLimit = false)
    {
      var sampleList = new List<SampleValue>();
      var sampleCount = new Dictionary<string, int>();
      if (_SampleValueHandler != null && _AssemblyAnalysisTreeView.CheckedPaths.Length != 0)
      {
        foreach (var rootPart in _AssemblyAnalysisTreeView.CheckedPaths.OrderBy(k => k.ToString()).ThenBy(m => m.Name))
        {
          var sValue = await this._SampleValueHandler(definition, rootPart);
          foreach (var val in sValue)
          {
            if (sampleCount.ContainsKey(val.Value))
            {
              sampleCount[val.Value]++;
            }
            else
            {
              sampleList.Add(val);
              sampleCount.Add(val.Value, 1);
            }
          }
        }
      }

      var list = sampleList.Where(s => (sampleCount[s.Value] > 1)).ToList();

      // The Text of each value is compared with StringLogicalComparer, and the argument order is
      // swapped for Descending; an unsorted mode keeps the first-seen order.
      switch ((_GetSampleValuesSortMode is null ? SampleValuesSortMode.Unsorted : _GetSampleValuesSortMode(definition.Key)))
      {
        case SampleValuesSortMode.Ascending:
          list.Sort((v1, v2) => StringLogicalComparer.Default.Compare(v1.Text, v2.Text));
          break;
        case SampleValuesSortMode.Descending:
          list.Sort((v1, v2) => StringLogicalComparer.Default.Compare(v2.Text, v1.Text));
          break;
      }

      return list.ToArray();
    }

    /// <summary>
    /// For catalog attributes, when an entry key's default ToString equals the condition value, the
    /// value is rewritten to that key's invariant-culture string. Null conditions and non-catalog
    /// conditions pass through unchanged.
    /// </summary>
    private AttributeConditionDescription UpdateAttributeConditionDescription(AttributeConditionDescription cond)
    {
      if (cond is not null && cond.Definition is CatalogAttributeDefinition)
      {
        var catalog = this._InspectionPlanService.Catalogs[((CatalogAttributeDefinition)cond.Definition).Catalog];
        if (catalog is not null)
        {
          foreach (var catalogEntry in catalog.CatalogEntries)
          {
            if (catalogEntry.Key.ToString() == cond.Value)
            {
              cond.Value = catalogEntry.Key.ToString(CultureInfo.InvariantCulture);
              break;
            }
          }
        }
      }

      return cond;
    }

    private void UncheckAllToolStripMenuItem_Click(object sender, EventArgs e)
    {
      this._AssemblyAnalysisTreeView.UncheckNodes(this._AssemblyAnalysisTreeView.CheckedPaths);
    }

    private void ExpandAllToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Does nothing unless nodes are selected and the tree has a model.
      if (this._AssemblyAnalysisTreeView.SelectedPaths.Length != 0 && this._AssemblyAnalysisTreeView.Model is not null)
      {
        var paths = this._AssemblyAnalysisTreeView.SelectedPaths;
        try
        {
          this._AssemblyAnalysisTreeView.Cursor = System.Windows.Input.Cursors.Wait;
          // Everything below the selected paths is fetched before expanding, so the expansion can
          // reach every level. A failure is reported in a message box, and the finally block
          // always restores the arrow cursor.
          this._AssemblyAnalysisTreeView.Model.FetchAll(null, true, paths);

          this._AssemblyAnalysisTreeView.ExpandPaths(paths, true, true);
          this._AssemblyAnalysisTreeView.ScrollIntoView(paths.FirstOrDefault());
        }
        catch (Exception ex)
        {
          System.Windows.Forms.MessageBox.Show(this, ResourceHelper.Get(typeof(QdbResources), "OperationFailed") + "\n\n" + ex.Message, ResourceHelper.Get(typeof(QdbResources), "ExpandAllCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
          this._AssemblyAnalysisTreeView.Cursor = System.Windows.Input.Cursors.Arrow;
        }
      }
    }

    private void CollapseAllToolStripMenuItem_Click(object sender, EventArgs e)
    {
      this._AssemblyAnalysisTreeView.CollapsePaths(this._AssemblyAnalysisTreeView.SelectedPaths);
    }

    /// <summary>
    /// Adds newly checked paths to the end of the list and removes unchecked ones, which keeps the
    /// check order; a null CheckInfo is ignored.
    /// </summary>
    private void AssemblyAnalysisTreeView_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
      if (e.CheckInfo != null)
      {
        foreach (var checkedPath in e.CheckInfo.Where(n => n.Value))
        {
          this._SortedCheckedPaths.Add(checkedPath.Key);
        }
        foreach (var unCheckedPath in e.CheckInfo.Where(n => !n.Value))
        {
          this._SortedCheckedPaths.Remove(unCheckedPath.Key);
        }
      }
    }

    /// <summary>
    /// Runs on OK. In attribute mode without a condition it returns early and leaves _Value
    /// untouched.
    /// </summary>
    private void UpdateSelection()
    {
      var cond = this._SpecificSelectionCriteriaViewModel?.Model as AttributeConditionDescription;

      if (this._GroupByAttributeRadioButton.Checked && cond is null)
        return;

      // A new config replaces any previous one, so paths and settings from the last run do not
      // carry over.
      this._Value.AssemblyAnalysis = new AssemblyAnalysisConfig();
      this._Value.AssemblyAnalysis.Paths.AddRange(this._SortedCheckedPaths);
      this._Value.AssemblyAnalysis.GroupingType = this._GroupByAttributeRadioButton.Checked ? AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute : AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByOrder;

      // Only attribute grouping rewrites the search strategy, clears the filter conditions and
      // stores the condition; order grouping leaves those members of _Value as they were.
      if (this._GroupByAttributeRadioButton.Checked)
      {
        this._Value.SearchStrategy = MeasurementSearchStrategy.ByAttribute;
        this._Value.FilterConditions = new List<AttributeConditionDescription>();
        this._Value.AssemblyAnalysis.SeparationKey = cond.Definition.Key;
        this._Value.SpecificSelection = new SpecificSelectionCriteria(cond);
      }

      this._Value.AssemblyAnalysis.XAxisType = this._RbAssemblies.Checked ? AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Assemblies : AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Separation;


      // The summary is built last because CreateValueText reads the paths, grouping, condition and
      // x-axis set above.
      this._Value.SpecialValueText = CreateValueText(this._InspectionPlanService, this._Value);
    }

    /// <summary>
    /// Creates the text representation of this element.
    /// </summary>
    /// <param name="inspectionPlanService">Service to access inspection plan informations from.</param>
    /// <param name="value">The value to create the text from.</param>
    /// <returns>The text representation of this element.</returns>
    public static string CreateValueText(IInspectionPlanService inspectionPlanService, ISearchCriteriaDescription value)
    {
      // The text is a localized title, the sorted path list, a grouping section, and an x-axis
      // line. No text is produced without an assembly-analysis config.
      if (value is null || value.AssemblyAnalysis is null) { return null; }

      var sb = new StringBuilder(ResourceHelper.Get<QdbResources>("AssemblyAnalysis")).Append(":");
      sb.Append(Environment.NewLine).Append(Environment.NewLine);
      sb.Append(ResourceHelper.Get(typeof(QdbResources), "AssemblyAnalysis_Path")).Append(Environment.NewLine);
      foreach (var rootPart in value.AssemblyAnalysis.Paths.OrderBy(k => k.ToString()).ThenBy(m => m.Name))
      {
        sb.AppendLine(rootPart.ToString());
      }
      sb.Append(Environment.NewLine);
      if (value.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByAttribute)
      {
        sb.Append(ResourceHelper.Get<AssemblyAnalysisWizard>("_GroupByAttributeRadioButton.Text")).AppendLine().AppendLine();
        // Attribute grouping expects SpecificSelection with a condition search, and a connected
        // service, because the condition is rebuilt from them here.
        var cond = GetSeparationCondition(inspectionPlanService, value.AssemblyAnalysis.SeparationKey, value.SpecificSelection.SpecificAttributeConditionSearch.Operation, value.SpecificSelection.SpecificAttributeConditionSearch.Value);
        sb.Append(cond.ConvertToString(inspectionPlanService.Configuration, inspectionPlanService.Catalogs));
      }
      else if (value.AssemblyAnalysis.GroupingType == AssemblyAnalysisConfig.AssemblyAnalysisGroupingType.ByOrder)
      {
        sb.Append(ResourceHelper.Get<AssemblyAnalysisWizard>("_GroupByOrderRadioButton.Text")).AppendLine().AppendLine();
        // Order grouping describes the whole criteria with QdbSelectionTypeConverter instead of a
        // single condition.
        sb.Append(new QdbSelectionTypeConverter(inspectionPlanService, false).ConvertToString(value));
      }
      sb.Append(Environment.NewLine).Append(Environment.NewLine);

      sb.Append(ResourceHelper.Get<AssemblyAnalysisWizard>("_XAxisLabel.Text") + " ");
      sb.Append(value.AssemblyAnalysis.XAxisType == AssemblyAnalysisConfig.AssemblyAnalysisXAxisType.Assemblies ? ResourceHelper.Get<AssemblyAnalysisWizard>("_RbAssemblies.Text") : ResourceHelper.Get<AssemblyAnalysisWizard>("_RbSeparation.Text"));

      return sb.ToString();
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
      this.UpdateSelection();
    }

    private void SpecificSelectionCriteriaControl_Changed(object sender, EventArgs e)
    {
      this.UpdateOKButton();
    }

    /// <summary>
    /// Also wired to _GroupByOrderRadioButton, so either button refreshes the state; the condition
    /// view is enabled only for attribute grouping.
    /// </summary>
    private void GroupByAttributeRadioButton_CheckedChanged(object sender, EventArgs e)
    {
      this._CriteriaHost.Enabled = this._GroupByAttributeRadioButton.Checked;
      this.UpdateOKButton();
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Creates the designer controls and applies their localized resources. The OK and Cancel
    /// buttons become the form's accept and cancel buttons. Because OK carries DialogResult.OK, its
    /// Click runs UpdateSelection before the dialog closes.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AssemblyAnalysisWizard));
      this._ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
      this._ExpandAllToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
      this._CollapseAllToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
      this._ToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
      this._UncheckAllToolStripMenuItem = new Zenlelio.WELVIREL.Controls.UIAutomationToolStripMenuItem();
      this._OkButton = new System.Windows.Forms.Button();
      this._CancelButton = new System.Windows.Forms.Button();
      this._XAxisLabel = new System.Windows.Forms.Label();
      this._RbSeparation = new System.Windows.Forms.RadioButton();
      this._RbAssemblies = new System.Windows.Forms.RadioButton();
      this._ElementHost = new System.Windows.Forms.Integration.ElementHost();
      this._ToolTip = new System.Windows.Forms.ToolTip(this.components);
      this._GroupByAttributeRadioButton = new System.Windows.Forms.RadioButton();
      this._GroupByOrderRadioButton = new System.Windows.Forms.RadioButton();
      this.panel1 = new System.Windows.Forms.Panel();
      this._CriteriaHost = new System.Windows.Forms.Integration.ElementHost();
      this._ContextMenuStrip.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // _ContextMenuStrip
      // 
      this._ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._ExpandAllToolStripMenuItem,
            this._CollapseAllToolStripMenuItem,
            this._ToolStripSeparator,
            this._UncheckAllToolStripMenuItem});
      this._ContextMenuStrip.Name = "_ContextMenuStrip";
      resources.ApplyResources(this._ContextMenuStrip, "_ContextMenuStrip");
      // 
      // _ExpandAllToolStripMenuItem
      // 
      this._ExpandAllToolStripMenuItem.Name = "_ExpandAllToolStripMenuItem";
      resources.ApplyResources(this._ExpandAllToolStripMenuItem, "_ExpandAllToolStripMenuItem");
            this._ExpandAllToolStripMenuItem.Click += new System.EventHandler(this.ExpandAllToolStripMenuItem_Click);
      // 
      // _CollapseAllToolStripMenuItem
      // 
      this._CollapseAllToolStripMenuItem.Name = "_CollapseAllToolStripMenuItem";
      resources.ApplyResources(this._CollapseAllToolStripMenuItem, "_CollapseAllToolStripMenuItem");
      this._CollapseAllToolStripMenuItem.Click += new System.EventHandler(this.CollapseAllToolStripMenuItem_Click);
      // 
      // _ToolStripSeparator
      // 
      this._ToolStripSeparator.Name = "_ToolStripSeparator";
      resources.ApplyResources(this._ToolStripSeparator, "_ToolStripSeparator");
      // 
      // _UncheckAllToolStripMenuItem
      // 
      this._UncheckAllToolStripMenuItem.Name = "_UncheckAllToolStripMenuItem";
      resources.ApplyResources(this._UncheckAllToolStripMenuItem, "_UncheckAllToolStripMenuItem");
      this._UncheckAllToolStripMenuItem.Click += new System.EventHandler(this.UncheckAllToolStripMenuItem_Click);
      // 
      // _OkButton
      // 
      resources.ApplyResources(this._OkButton, "_OkButton");
      this._OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this._OkButton.Name = "_OkButton";
      this._OkButton.UseVisualStyleBackColor = true;
      this._OkButton.Click += new System.EventHandler(this.OkButton_Click);
      // 
      // _CancelButton
      // 
      resources.ApplyResources(this._CancelButton, "_CancelButton");
      this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._CancelButton.Name = "_CancelButton";
      this._CancelButton.UseVisualStyleBackColor = true;
      //  
      //  _XAxisLabel
      // 
      resources.ApplyResources(this._XAxisLabel, "_XAxisLabel");
      this._XAxisLabel.Name = "_XAxisLabel";
      // 
      // _RbSeparation
      // 
      resources.ApplyResources(this._RbSeparation, "_RbSeparation");
      this._RbSeparation.Name = "_RbSeparation";
      this._RbSeparation.TabStop = true;
      this._RbSeparation.UseVisualStyleBackColor = true;
      // 
      // _RbAssemblies
      // 
      resources.ApplyResources(this._RbAssemblies, "_RbAssemblies");
      this._RbAssemblies.Name = "_RbAssemblies";
      this._RbAssemblies.TabStop = true;
      this._RbAssemblies.UseVisualStyleBackColor = true;
      // 
      // _ElementHost
      // 
      resources.ApplyResources(this._ElementHost, "_ElementHost");
      this._ElementHost.Name = "_ElementHost";
      this._ElementHost.Child = null;
      // 
      // _GroupByAttributeRadioButton
      // 
      resources.ApplyResources(this._GroupByAttributeRadioButton, "_GroupByAttributeRadioButton");
      this._GroupByAttributeRadioButton.Name = "_GroupByAttributeRadioButton";
      this._GroupByAttributeRadioButton.TabStop = true;
      this._ToolTip.SetToolTip(this._GroupByAttributeRadioButton, resources.GetString("_GroupByAttributeRadioButton.ToolTip"));
      this._GroupByAttributeRadioButton.UseVisualStyleBackColor = true;
      this._GroupByAttributeRadioButton.CheckedChanged += new System.EventHandler(this.GroupByAttributeRadioButton_CheckedChanged);
      // 
      // _GroupByOrderRadioButton
      // 
      resources.ApplyResources(this._GroupByOrderRadioButton, "_GroupByOrderRadioButton");
      this._GroupByOrderRadioButton.Name = "_GroupByOrderRadioButton";
      this._GroupByOrderRadioButton.TabStop = true;
      this._ToolTip.SetToolTip(this._GroupByOrderRadioButton, resources.GetString("_GroupByOrderRadioButton.ToolTip"));
      this._GroupByOrderRadioButton.UseVisualStyleBackColor = true;
      this._GroupByOrderRadioButton.CheckedChanged += new System.EventHandler(this.GroupByAttributeRadioButton_CheckedChanged);
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Controls.Add(this._GroupByAttributeRadioButton);
      this.panel1.Controls.Add(this._GroupByOrderRadioButton);
      this.panel1.Name = "panel1";
      // 
      // _CriteriaHost
      // 
      resources.ApplyResources(this._CriteriaHost, "_CriteriaHost");
      this._CriteriaHost.Name = "_CriteriaHost";
      this._CriteriaHost.Child = null;
      // 
      // AssemblyAnalysisWizard
      // 
      this.AcceptButton = this._OkButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.CancelButton = this._CancelButton;
      this.Controls.Add(this._CriteriaHost);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this._RbSeparation);
      this.Controls.Add(this._RbAssemblies);
      this.Controls.Add(this._XAxisLabel);
      this.Controls.Add(this._ElementHost);
      this.Controls.Add(this._CancelButton);
      this.Controls.Add(this._OkButton);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AssemblyAnalysisWizard";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this._ContextMenuStrip.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    #region IDisposable Support

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

      // The tree view is not in the components container, so its event is unhooked here
      // separately, whether or not disposing is true.
      this._AssemblyAnalysisTreeView.CheckedChanged -= this.AssemblyAnalysisTreeView_CheckedChanged;

      base.Dispose(disposing);
    }

    #endregion

    #region ISampleValueService Implementations
    /// <summary>
    /// Answers with the duplicated values across all checked tree paths via
    /// SampleValueHandlerAsync, rather than values for the single part passed in.
    /// </summary>
    public async Task<SampleValue[]> GetSampleValuesAsync(AbstractAttributeDefinition definition, PathInformation rootPart, bool extendedSearch = false)
    {
      return await this.SampleValueHandlerAsync(definition, extendedSearch).ConfigureAwait(false);
    } 
    #endregion
  }
}
