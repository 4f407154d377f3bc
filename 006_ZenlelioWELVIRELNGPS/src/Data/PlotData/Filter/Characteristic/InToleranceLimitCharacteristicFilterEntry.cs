/*
 * Passes a characteristic when its measured values stay inside a chosen tolerance limit, using the
 * name and order of each limit from the settings service's tolerance limit configuration. Both
 * services are required at construction, and Setup then sets the limit and data source. IsValid
 * judges aggregated data and nominal-actual characteristics by status colour, and all other
 * characteristics by comparing raw values with the characteristic's limit. A PageStatusFlag read
 * during deserialization is held until ConvertTo62 maps it onto the red or yellow range limit of a
 * given configuration.
 */
using System;
using Common;
using Zenlelio.WELVIREL.NGPS.Data.PageStatus;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;
using Zenlelio.WELVIREL.PiWeb.Metrology.Limits;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic
{
  public class InToleranceLimitCharacteristicFilterEntry : CharacteristicFilterEntry
  {
    private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
    private readonly ISettingsService _SettingsService;
    /// <summary>
    /// Set only by Deserialize from a "PageStatusFlag" element and cleared by ConvertTo62; null
    /// means there is nothing to convert.
    /// </summary>
    private PageStatusFlag? _PageStatusFlag;

    public InToleranceLimitCharacteristicFilterEntry(
      IInspectionPlanLookupService inspectionPlanLookupService,
      ISettingsService settingsService)
    {
      this._InspectionPlanLookupService = inspectionPlanLookupService ??
                                          throw new ArgumentNullException("inspectionPlanLookupService");
      this._SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
    }

    public WellKnownToleranceLimits Limit { get; private set; }

    /// <summary>
    /// Returns this so that construction and setup can be chained.
    /// </summary>
    public InToleranceLimitCharacteristicFilterEntry Setup(WellKnownToleranceLimits limit,
                                                            DataSourceType dataSourceType)
    {
      this.Limit = limit;
      this.DataSource = dataSourceType;
      return this;
    }

    public override string GetName()
    {
      return ResourceHelper.Format<InToleranceLimitCharacteristicFilterEntry>("Name", this.GetLimitDescription());
    }

    private string GetLimitDescription()
    {
      return this._SettingsService.ToleranceLimitsConfiguration[this.Limit].Name;
    }

    public override bool IsValid(IMeasurementViewCollection measurementViewCollection,
                                  IInspectionPlanEntity characteristic)
    {
      if (measurementViewCollection == null || characteristic == null)
      {
        return false;
      }

      var toleranceLimitOrder = this._SettingsService.ToleranceLimitsConfiguration;
      // Aggregated collections and nominal-actual characteristics are judged by status colour
      // rather than by comparing each value against the limit.
      if (measurementViewCollection.HasAggregatedMeasurements ||
          characteristic.GetCharacteristicType() == WellKnownCatalogEntries.Characteristic.Type.NominalActual)
      {
        var statusColors = this.GetMeasurements(measurementViewCollection)
         .SelectMany(m => m[characteristic.Uuid])
         .Select(v => measurementViewCollection.HasAggregatedMeasurements
                          ? v.GetAggregatedStatusColor()
                          : PageStatusHelper.GetStatusColor(v.Characteristic,
                                                            this._InspectionPlanLookupService.Catalogs,
                                                            toleranceLimitOrder,
                                                            v.Value));

        var limitDefinition = toleranceLimitOrder[this.Limit];
        // Each colour is mapped back to a tolerance limit, and colours that map to none are
        // skipped. The filter passes only if each remaining limit has a lower Order than the
        // chosen one: a chosen limit of Order 2 passes colours mapping to Order 0 or 1 but fails
        // one mapping to Order 2. When no colour maps to a limit, All returns true.
        return statusColors.Select(status => status.PageStatusToToleranceLimit(toleranceLimitOrder))
                    .Where(limit => limit != null)
                    .All(limit => limitDefinition.Order > toleranceLimitOrder[(WellKnownToleranceLimits) limit].Order);
      }
      // In the other case, raw values are checked against the characteristic's limit for
      // this.Limit; All on an empty sequence returns true, so a characteristic with no values
      // passes.
      return this.GetMeasurements(measurementViewCollection)
        .SelectMany(m => m[characteristic.Uuid])
        // Only evaluate those characteristics that have values to evaluate
        // If no values exist, the attribute filter is ignored for that characteristic
        .Where(v => v != null && v.Value.HasValue)
        .All(v => !LimitAlgorithms.ValueIsOutOfLimit((double) v.Value, v.Characteristic.GetLimit(this.Limit,
                                                                                                 toleranceLimitOrder)));
    }

    public void ConvertTo62(ToleranceLimitsConfiguration toleranceLimitsConfiguration)
    {
      if (!this._PageStatusFlag.HasValue)
      {
        return;
      }

      // The red range limit is the default; only a Warning flag selects the yellow range limit.
      this.Limit = toleranceLimitsConfiguration.RedRangeLimit;
      if (this._PageStatusFlag == PageStatusFlag.Warning)
      {
        this.Limit = toleranceLimitsConfiguration.YellowRangeLimit;
      }

      // Clearing the flag makes any later call return immediately.
      this._PageStatusFlag = null;
    }

    public override bool Equals(object obj)
    {
      if (base.Equals(obj))
      {
        var other = obj as InToleranceLimitCharacteristicFilterEntry;
        if (other != null)
        {
          // base.Equals has already ensured the same runtime type and DataSource, so only Limit
          // remains to compare.
          return this.Limit == other.Limit;
        }
      }

      return false;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode() ^ this.Limit.GetHashCode();
    }

    public override void Serialize(IWritableNode node)
    {
      base.Serialize(node);
      node.WriteEnumElement("Limit", this.Limit);
    }

    public override bool Deserialize(IReadableNode node)
    {
      // Base elements are tried first; unknown names return false so that the caller can handle
      // them.
      if (base.Deserialize(node))
      {
        return true;
      }

      switch (node.Name)
      {
        case "Limit":
          this.Limit = node.ReadEnumElement<WellKnownToleranceLimits>();
          return true;

        case "PageStatusFlag":
          this._PageStatusFlag = node.ReadEnumElement<PageStatusFlag>();
          return true;

        default:
          return false;
      }
    }
  }
}
