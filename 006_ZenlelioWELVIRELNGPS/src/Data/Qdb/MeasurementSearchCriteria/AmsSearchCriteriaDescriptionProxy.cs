using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
  /// <summary>
  /// This class describes a number of MeasurementsSelectionCriteria for each page in analysis mode
  /// Instances of this class describes, which initial selection for measurements should be applied to a newly opened page
  /// If there's an overwrite selection for this page, that one will be used
  /// Otherwise the PageSelectionSettings of the PageCriteria will be applied
  /// </summary>
  public class AmsSearchCriteriaDescriptionProxy : ISearchCriteriaDescription
  {
    #region ctor

    /// <summary>
    /// Subscribes to the wrapped object's Changed event so its changes are re-raised from this
    /// proxy; Dispose removes the handler again.
    /// </summary>
    public AmsSearchCriteriaDescriptionProxy( AmsSearchCriteriaDescription ams )
    {
      _Ams = ams;
      _Ams.Changed += AmsOnChanged;
    }

    /// <summary>
    /// Subscribes to the new inner object's Changed event so its changes are re-raised through
    /// this proxy.
    /// </summary>
    public AmsSearchCriteriaDescriptionProxy()
    {
      _Ams = new AmsSearchCriteriaDescription( new SearchCriteriaDescription() );
      _Ams.Changed += AmsOnChanged;
    }
    #endregion

    #region IsOverride properties
    public AmsConfigMode AggregatedMeasurementsConfigMode
    {
      get
      {
        return _Ams.AggregatedMeasurementsConfigMode;
      }

      set
      {
        // Setting the current mode again is a no-op, so the overridden settings are not reset from
        // the page.
        if( value.Equals( _Ams.AggregatedMeasurementsConfigMode ) )
          return;

        // The aggregation settings are copied from the page before the mode changes, so switching
        // to Overwrite starts from the page values instead of stale ones.
        ResetMeasurementsAggregation();

        _Ams.AggregatedMeasurementsConfigMode = value;
      }
    }


    /// <summary>
    /// Returns the search criteria which is based on the AggregateMeasurementsSettingsMode setting. So if the search criteria for a measurement search belongs to the AggregateMeasurementsSettings then it will return this object.
    /// By default the AggregateMeasurementsSettingsMode is set to InheritFromPage. This property would so return the PageCriteria
    /// </summary>
    private SearchCriteriaDescription AggregationMeasurementsSettingsBase
    {
      get
      {
        return _Ams.AggregatedMeasurementsConfigMode == AmsConfigMode.Overwrite ? _Ams : _Ams.PageCriteria;
      }
    }

    /// <summary>
    /// Returns the search criteria which is based on the GroupingMode. Actually the source for settings is the GroupingMode which
    /// can be PageCriteria or overwrite. But as the settings will be stored in the PageCriteria and we don't have a copy, we call this property GroupingBase
    /// 
    /// </summary>
    private SearchCriteriaDescription GroupingBase
    {
      get
      {
        return _Ams.GroupingConfigMode == AmsConfigMode.Overwrite ? _Ams : _Ams.PageCriteria;
      }
    }

    public AmsConfigMode GroupingConfigMode
    {
      get
      {
        return _Ams.GroupingConfigMode;
      }

      set
      {
        if( value.Equals( _Ams.GroupingConfigMode ) )
          return;

        // Grouping is reset from a clone of the page settings before the mode switch, so both
        // directions leave _Ams holding the page's grouping.
        ResetGrouping();
        _Ams.GroupingConfigMode = value;
      }

    }

    /// <summary>
    /// SearchCriteria on which single- and rangeMeasurements will be based. If one of these two is set to overwrite then the ams
    /// object will be used otherwise the PageCriteria will be used.
    /// </summary>
    private SearchCriteriaDescription IndividualSelectionBase
    {
      get
      {
        // Single measurements and the measurement range share the SpecificSelection object, so an
        // override of either one makes the whole selection come from _Ams.
        return _Ams.SingleMeasurementsConfigMode == AmsConfigMode.Overwrite || _Ams.MeasurementRangeConfigMode == AmsConfigMode.Overwrite ? _Ams : _Ams.PageCriteria;
      }
    }

    public AmsConfigMode MeasurementRangeConfigMode
    {
      get
      {
        return _Ams.MeasurementRangeConfigMode;
      }
      set
      {
        if( value.Equals( _Ams.MeasurementRangeConfigMode ) )
          return;
        // The range fields are copied from the page first, and only then is the new mode stored.
        ResetMeasurementRange();
        _Ams.MeasurementRangeConfigMode = value;
      }
    }

    /// <summary>
    /// Returns the searchCriteria which are based on the MeasurementRangeSettingConfigMode. This can be either the
    /// AmsSearchCriteriaDescription or the PageCriteria
    /// </summary>
    private SearchCriteriaDescription SearchStrategyBase
    {
      get
      {
        return _Ams.MeasurementRangeConfigMode == AmsConfigMode.Overwrite ? _Ams : _Ams.PageCriteria;
      }
    }

    private SearchCriteriaDescription ShowDeviationBase
    {
      get
      {
        //if the mode ShowDeviationMode is not set to overwrite then the PageCriteria will be returned
        return _Ams.ShowDeviationsConfigMode == AmsConfigMode.Overwrite ? _Ams : _Ams.PageCriteria;
      }
    }

    public AmsConfigMode ShowDeviationsConfigMode
    {
      get
      {
        return _Ams.ShowDeviationsConfigMode;
      }
      set
      {
        if( value.Equals( _Ams.ShowDeviationsConfigMode ) )
          return;

        ResetShowDeviations();
        _Ams.ShowDeviationsConfigMode = value;
      }
    }

    public AmsConfigMode SingleMeasurementsConfigMode
    {
      get
      {
        return _Ams.SingleMeasurementsConfigMode;
      }
      set
      {
        if( value.Equals( _Ams.SingleMeasurementsConfigMode ) )
          return;

        ResetSingleMeasurements();
        _Ams.SingleMeasurementsConfigMode = value;
      }
    }
    #endregion


    #region ChangedHandling


    private void AmsOnChanged( object sender, ChangeRaisedEventArgs changeRaisedEventArgs )
    {
      ReRaiseChanged( changeRaisedEventArgs );
    }

    /// <summary>
    /// The event is raised with _Ams as the sender, not this proxy.
    /// </summary>
    void ReRaiseChanged( ChangeRaisedEventArgs e )
    {
      if( Changed != null )
        Changed( _Ams, e );
    }
    #endregion

    #region Reset-Methods
    void ResetGrouping()
    {
      // A clone is used so that later edits to the override never change the page's own settings
      // object.
      SearchCriteriaSettings clonedSettings = InMemorySnapshot.Clone( _Ams.PageCriteria.Settings, null );
     _Ams.Settings = clonedSettings;
    }

    void ResetMeasurementRange()
    {
      // The page criteria are cloned once so all copied fields come from one snapshot and none of
      // them share references with the page.
      SearchCriteriaDescription pageCriteria = InMemorySnapshot.Clone( _Ams.PageCriteria, null );
      _Ams.SearchStrategy = pageCriteria.SearchStrategy;
      _Ams.LastMeasurements = pageCriteria.LastMeasurements;
      _Ams.DateSearchCriteria = pageCriteria.DateSearchCriteria;

      _Ams.SpecificSelection.SpecificAttributeConditionSearch = pageCriteria.SpecificSelection.SpecificAttributeConditionSearch;

      // The Specific strategy inherited from the page forces single measurements back to the page
      // as well, and that reset runs through the property setter.
      if( _Ams.SearchStrategy == MeasurementSearchStrategy.Specific )
        SingleMeasurementsConfigMode = AmsConfigMode.InheritFromPage;

      // If single measurements are not overridden they must follow the page again, because a range
      // reset may have replaced the shared selection source.
      if( _Ams.SingleMeasurementsConfigMode != AmsConfigMode.Overwrite )
        ResetSingleMeasurements();
    }

    void ResetMeasurementsAggregation()
    {
      SearchCriteriaDescription pageCriteria = InMemorySnapshot.Clone( _Ams.PageCriteria, null );
      _Ams.AggregationMeasurementsSettings = pageCriteria.AggregationMeasurementsSettings;
    }

    void ResetShowDeviations()
    {
      SearchCriteriaDescription pageCriteria = InMemorySnapshot.Clone( _Ams.PageCriteria, null );
      _Ams.ShowDeviationsSettings = pageCriteria.ShowDeviationsSettings;
    }

    void ResetSingleMeasurements()
    {
      SearchCriteriaDescription pageCriteria = InMemorySnapshot.Clone( _Ams.PageCriteria, null );
      _Ams.SpecificSelection.IsLimitingSearchResult = pageCriteria.SpecificSelection.IsLimitingSearchResult;
      _Ams.SpecificSelection.SpecificMeasUuidSearch = pageCriteria.SpecificSelection.SpecificMeasUuidSearch;
    }
    #endregion


    #region ISearchCriteriaDescription
    /// <summary>
    /// Only removes the event handler; _Ams itself is left undisposed.
    /// </summary>
    public void Dispose()
    {
      if( _Ams != null )
        _Ams.Changed -= AmsOnChanged;
    }


    public object Clone()
    {
      // The proxy wraps a clone of _Ams, and the new proxy subscribes to the clone's Changed
      // event.
      return new AmsSearchCriteriaDescriptionProxy( (AmsSearchCriteriaDescription)_Ams.Clone() );
    }

    public AggregationMeasurementsSettings AggregationMeasurementsSettings
    {
      get
      {
        return AggregationMeasurementsSettingsBase.AggregationMeasurementsSettings;
      }
      set
      {
        AggregationMeasurementsSettingsBase.AggregationMeasurementsSettings = value;
      }
    }

    public AssemblyAnalysisConfig AssemblyAnalysis
    {
      get
      {
        // Assembly analysis has no override mode and always reads and writes the page criteria.
        return _Ams.PageCriteria.AssemblyAnalysis;
      }
      set
      {
        _Ams.PageCriteria.AssemblyAnalysis = value;
      }
    }

    /// <summary>
    ///   Gets or sets date search criteria for limiting measurements in search by start and end date.
    /// </summary>
    public DateSearchCriteriaDescription DateSearchCriteria
    {
      get
      {
        return SearchStrategyBase.DateSearchCriteria;
      }
      set
      {
        SearchStrategyBase.DateSearchCriteria = value;
      }
    }

    public IRequestLastMeasurementSearchCriteria RequestLastMeasurementSearchCriteria
    {
      get
      {
        return SearchStrategyBase.RequestLastMeasurementSearchCriteria;
      }
    }

    public List<AttributeConditionDescription> FilterConditions
    {
      get
      {
        // Filter conditions always belong to _Ams, whatever the config modes are.
        return _Ams.FilterConditions;
      }
      set
      {
        _Ams.FilterConditions = value;
      }
    }

    /// <summary>
    ///   Gets or sets a criteria description for limiting measurements in search by number of measurements.
    /// </summary>
    public LastNMeasurements LastMeasurements
    {
      get
      {
        return SearchStrategyBase.LastMeasurements;
      }
      set
      {
        SearchStrategyBase.LastMeasurements = value;
      }
    }

    /// <summary>
    ///   Gets or sets the settings of the primary measurement key.
    /// </summary>
    public PrimaryMeasurementKeySettings PrimaryMeasurementKeySettings
    {
      get
      {
        return _Ams.PageCriteria.PrimaryMeasurementKeySettings;
      }
      set
      {
        _Ams.PageCriteria.PrimaryMeasurementKeySettings = value;
      }
    }

    /// <summary>
    ///   Gets or sets the SearchStrategy. Defines how is the overall limit for measurements in the search result defined.
    /// </summary>
    public MeasurementSearchStrategy SearchStrategy
    {
      get
      {
        return SearchStrategyBase.SearchStrategy;
      }
      set
      {
        SearchStrategyBase.SearchStrategy = value;
      }
    }
    /// <summary>
    ///   Gets or sets the grouping settings.
    /// </summary>
    public SearchCriteriaSettings Settings
    {
      get
      {
        return GroupingBase.Settings;
      }
      set
      {
        GroupingBase.Settings = value;
      }
    }

    public ShowDeviationsConfig ShowDeviationsSettings
    {
      get
      {
        return ShowDeviationBase.ShowDeviationsSettings;
      }
      set
      {
        ShowDeviationBase.ShowDeviationsSettings = value;
      }
    }

    /// <summary>
    ///   get or sets a bool, which indicates whether all PartMeasurements should be showed for a specific part, or only the measurement with the max PrimaryMeasKey
    /// </summary>
    public bool ShowMeasurementsOfAllParts
    {
      get
      {
        return _Ams.PageCriteria.ShowMeasurementsOfAllParts;
      }
      set
      {
        _Ams.PageCriteria.ShowMeasurementsOfAllParts = value;
      }
    }

    /// <summary>
    /// Gets or sets the special value text.
    /// </summary>
    public string SpecialValueText
    {
      get
      {
        return _Ams.PageCriteria.SpecialValueText;
      }
      set
      {
        _Ams.PageCriteria.SpecialValueText = value;
      }
    }

    /// <summary>
    ///   Gets selection of specific measurements or specific part keys
    /// </summary>
    public SpecificSelectionCriteria SpecificSelection
    {
      get
      {
        return IndividualSelectionBase.SpecificSelection;
      }
      set
      {
        IndividualSelectionBase.SpecificSelection = value;
      }
    }

    public ushort? GetEffectivePrimaryMeasurementKey()
    {
      return _Ams.PageCriteria.GetEffectivePrimaryMeasurementKey();
    }

    #endregion

    private AmsSearchCriteriaDescription _Ams;

    public event EventHandler<ChangeRaisedEventArgs> Changed;

    public void RaiseChanged( object raisedBy )
    {
      // Forwarded to _Ams, whose Changed event comes back here through AmsOnChanged.
      _Ams?.RaiseChanged( raisedBy );
    }

    public MeasurementFilterAttributes ToMeasurementSearchCriteria( AbstractInspectionPlanModel model, DateTime? lastMeasurementTime )
    {
      // Uses the resulting criteria computed by _Ams, not the per-mode base properties of this
      // proxy.
      return _Ams.GetResultingSearchCriteria().ToMeasurementSearchCriteria( model, lastMeasurementTime );
    }
  }
}
