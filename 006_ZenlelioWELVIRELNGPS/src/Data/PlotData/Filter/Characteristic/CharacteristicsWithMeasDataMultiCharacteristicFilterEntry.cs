/*
 * Passes a characteristic when any selected measurement holds a non-null value for it, either a
 * direct Value or at least one aggregated value; null inputs fail.
 */
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic
{
  public class CharacteristicsWithMeasDataMultiCharacteristicFilterEntry : CharacteristicFilterEntry
  {
    public override string GetName()
    {
      return ResourceHelper.Get<CharacteristicsWithMeasDataMultiCharacteristicFilterEntry>("Name");
    }

    public override bool IsValid(IMeasurementViewCollection measurementViewCollection,
                                  IInspectionPlanEntity characteristic)
    {
      if (measurementViewCollection == null || characteristic == null)
      {
        return false;
      }
      // Values are looked up by the characteristic's Uuid in each measurement, so with DataSource
      // LastMeasurement only the final measurement counts.
      return this.GetMeasurements(measurementViewCollection)
                 .SelectMany(m => m[characteristic.Uuid])
                 .Any(v => v != null && (v.Value != null ||
                                         v.GetAggregatedValueCount() > 0));
    }
  }
}
