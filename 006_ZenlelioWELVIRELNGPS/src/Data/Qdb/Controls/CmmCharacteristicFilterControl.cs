/*
 * A WinForms control that turns the states of its checkboxes, a depth box, a name filter and a
 * hosted WPF condition editor into an inspection-plan Filter and an array of characteristic value
 * filters, and can restore those states from earlier ones. Initialize must be called first: it
 * creates the condition editor's view model, and it passes the control itself in as the
 * sample-value service. Every input's change event, including the view model's Changed, goes to
 * FilterChanged. FilterChanged raises Changed only when Initialize is not restoring state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using Zenlelio.WELVIREL.Collections;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls
{

  /// <summary>
  /// Provides a control where a filter can be created or changed for an <see cref="AbstractInspectionPlanModel"/>
  /// </summary>
  public partial class CmmCharacteristicFilterControl : UserControl, ISampleValueService
  {
    private AbstractInspectionPlanModel _InspectionPlanModel;
    /// <summary>
    /// Created once per control and hosted in the ElementHost; Initialize replaces only its
    /// DataContext.
    /// </summary>
    private readonly FilterConditionsEditorView _FilterConditionsEditorView = new FilterConditionsEditorView();
    private FilterConditionEditorViewModel _FilterConditionEditorViewModel;
    /// <summary>
    /// Cleared by Initialize while it sets control states, so that those changes do not raise
    /// Changed.
    /// </summary>
    private bool _EventsEnabled = true;

    /// <summary/>
    public CmmCharacteristicFilterControl()
    {
      this.InitializeComponent();

      // Must follow InitializeComponent, since the host is created there.
      _SelectionCriteriaHost.Child = _FilterConditionsEditorView;
    }

    /// <summary>
    /// Raised when the filter selection is changed.
    /// </summary>
    public event EventHandler Changed;

    /// <summary>
    /// Gets the created <see cref="Filter"/> for this configuration.
    /// If there are no conditions null is returned instead.
    /// </summary>
    public Filter InspectionPlanFilter
    {
      get
      {
        // Null until Initialize has run on a connected model; the filter then gets no
        // characteristic criteria.
        IEnumerable<AttributeConditionDescription> conditionsIterator = _FilterConditionEditorViewModel?.Conditions.OfType<AttributeConditionDescription>();

        IList<VirtualAttributeFilter> virtualAttributeFilters = new List<VirtualAttributeFilter>();
        if ( _CharacteristicDepthCheckBox.Checked )
        {
          // The designer limits the value to 1 through 1000000, so the cast to int cannot
          // overflow.
          virtualAttributeFilters.Add( CharacteristicDepthFilter.Create( (int)_DepthNumericUpDown.Value ) );
        }
            if (_TolerancedCharacteristicsCheckBox.Checked)
            {
                virtualAttributeFilters.Add (new Data.Qdb.InspectionPlan.Filter.ToleratedCharacteristicsFilter());
            }

        Filter filter = new Filter
        {
          CharacteristicName = _InspectionPlanFilterControl.FilterCharacteristicName,
          CharacteristicCriterias = conditionsIterator?.ToArray(),
          VirtualAttributeFilters = virtualAttributeFilters.ToArray()
        };

        // Returns null rather than an empty Filter, so callers can tell that no filtering was
        // chosen.
        if (!filter.HasConditions)
        {
          return null;
        }
          
        return filter;
      }
    }

    /// <summary>
    /// Returns all defined characteristic value filters.
    /// </summary>
    public CharacteristicFilterEntry[] GetValueFilters( IInspectionPlanLookupService inspectionPlanLookupService, ISettingsService settingsService )
    {
      // Checking both tolerance boxes adds two entries that share a type and differ only in limit.
      List<CharacteristicFilterEntry> valueFilters = new List<CharacteristicFilterEntry>();

      if ( _CharacteristicsWithMeasurementValuesCheckBox.Checked )
      {
        valueFilters.Add( new CharacteristicsWithMeasDataMultiCharacteristicFilterEntry() );
      }
      if ( _CharacteristicOOTCheckBox.Checked )
      {
        // The lower-tolerance limit belongs to the OOT box, and the upper limit to the OOW box;
        // Initialize maps them back the same way.
        valueFilters.Add( new OutOfToleranceLimitCharacteristicFilterEntry( inspectionPlanLookupService, settingsService ).Setup( Common.WellKnownToleranceLimits.LowerTolerance, DataSourceType.AllFetchedMeasurements ) );
      }
      if ( _CharacteristicOOWCheckBox.Checked )
      {
        valueFilters.Add( new OutOfToleranceLimitCharacteristicFilterEntry( inspectionPlanLookupService, settingsService ).Setup( Common.WellKnownToleranceLimits.UpperTolerance, DataSourceType.AllFetchedMeasurements ) );
      }

      // Runs after Setup, so the last-measurement checkbox decides the data source of every entry.
      foreach ( CharacteristicFilterEntry valueFilter in valueFilters )
      {
        valueFilter.DataSource = _LastMeasurementOnly_Checkbox.Checked ? DataSourceType.LastMeasurement : DataSourceType.AllFetchedMeasurements;
      }

      if ( valueFilters.Count <= 0 )
      {
        // Returns null rather than an empty array when no value box is checked.
        return null;
      }
      return valueFilters.ToArray();
    }

    /// <summary>
    /// Initialize the filter selection.
    /// </summary>
    /// <param name="model">A model which represents the data source and contains the entity configuration</param>
    /// <param name="filter">A former selected filter which should be shown again</param>
    /// <param name="valueFilter">An array of <see cref="CharacteristicFilterEntry"/></param>
    public void Initialize( AbstractInspectionPlanModel model, Filter filter, CharacteristicFilterEntry[] valueFilter )
    {
      _EventsEnabled = false;

      this._InspectionPlanModel = model;

      // When the model is not connected, no view model is built and the controls keep their
      // current states.
      if ( this._InspectionPlanModel.IsConnected )
      {
        // Existing criteria, or an empty sequence when filter is null, go into a changeable
        // wrapper. Only characteristic attributes that pass the visibility check are offered, each
        // mapped to Entity.Characteristic.
        _FilterConditionEditorViewModel = new FilterConditionEditorViewModel( new ChangeableCollectionWrapper<ConditionDescription>( filter?.CharacteristicCriterias ?? Enumerable.Empty<ConditionDescription>() ),
          _InspectionPlanModel,
          _InspectionPlanModel.Configuration.CharacteristicAttributes.Where( a => Common.VerifyConfiguration.IsVisible( a )).ToDictionary( a => a, a => Entity.Characteristic ),
          new Dictionary<FieldDefinition, Entity>(),
          this,
          null,
          true );
        _FilterConditionsEditorView.DataContext = _FilterConditionEditorViewModel;
        _FilterConditionEditorViewModel.Changed += FilterChanged;

        if ( filter != null )
        {
          //Initialize InspectionPlanFilterControl
          _InspectionPlanFilterControl.FilterCharacteristicName = filter.CharacteristicName;

          //Initialize CharacteristicDepthCheckBox and _DepthNumericUpDown
          CharacteristicDepthFilter characteristicDepthFilter = filter.VirtualAttributeFilters.OfType<CharacteristicDepthFilter>().FirstOrDefault();
          _CharacteristicDepthCheckBox.Checked = characteristicDepthFilter != null;
          // Falls back to 1, the box's minimum, when the filter has no depth entry.
          _DepthNumericUpDown.Value = characteristicDepthFilter?.CharacteristicDepth ?? 1;


          //Initialize _TolerancedCharacteristicsCheckBox
          _TolerancedCharacteristicsCheckBox.Checked = filter.VirtualAttributeFilters.OfType<ToleratedCharacteristicsFilter>().FirstOrDefault() != null;
        }

        if ( valueFilter != null )
        {
          foreach ( CharacteristicFilterEntry characteristicFilterEntry in valueFilter )
          {
            if ( characteristicFilterEntry is CharacteristicsWithMeasDataMultiCharacteristicFilterEntry )
            {
              _CharacteristicsWithMeasurementValuesCheckBox.Checked = true;
            }
            else if ( characteristicFilterEntry is OutOfToleranceLimitCharacteristicFilterEntry outOfToleranceLimitCharacteristicFilterEntry
                      && outOfToleranceLimitCharacteristicFilterEntry.Limit == Common.WellKnownToleranceLimits.LowerTolerance )
            {
              _CharacteristicOOTCheckBox.Checked = true;
            }
            else if ( characteristicFilterEntry is OutOfToleranceLimitCharacteristicFilterEntry characteristicFilterEntryLimit
                      && characteristicFilterEntryLimit.Limit == Common.WellKnownToleranceLimits.UpperTolerance )
            {
              _CharacteristicOOWCheckBox.Checked = true;
            }

            // This is set for each entry, so the last entry decides the box. For example, with
            // [measured-data entry on LastMeasurement, OOT entry on AllFetchedMeasurements], the
            // box ends unchecked.
            _LastMeasurementOnly_Checkbox.Checked = characteristicFilterEntry.DataSource == DataSourceType.LastMeasurement;
          }
        }
      }

      // Changed is raised again only for later edits; the restore itself raises no Changed event.
      _EventsEnabled = true;
    }

    private Task<SampleValue[]> GetSampleValuesAsync( AbstractAttributeDefinition definition )
    {
      // The values come straight from the model's catalogs, so they are wrapped in a completed
      // task.
      return Task.FromResult( QdbDataProviderHelper.GetCatalogAttributeSampleValues( _InspectionPlanModel.Configuration, _InspectionPlanModel.Catalogs, definition ) );
    }

    private void FilterChanged( object sender, EventArgs e )
    {
      // This runs even while events are suppressed, so restoring the depth checkbox in Initialize
      // also enables or disables the depth box.
      if ( sender == _CharacteristicDepthCheckBox )
      {
        _DepthNumericUpDown.Enabled = _CharacteristicDepthCheckBox.Checked;
      }

      if ( this._EventsEnabled )
      {
        this.Changed?.Invoke( sender, e );
      }
    }

    /// <inheritdoc/>
    public async Task<SampleValue[]> GetSampleValuesAsync( AbstractAttributeDefinition definition, PathInformation rootPart, bool extendedSearch = false )
    {
      // Ignores rootPart and extendedSearch; the result depends only on the attribute definition.
      return await GetSampleValuesAsync( definition );
    }
  }
}
