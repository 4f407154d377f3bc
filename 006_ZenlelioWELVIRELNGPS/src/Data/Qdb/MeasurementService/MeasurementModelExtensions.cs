using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
  /// <summary>
  /// Additional measurement converting methods.
  /// </summary>
  public static class MeasurementModelExtensions
  {
    /// <summary>
    /// Return server API measurement as local <see cref="Measurement"/>.
    /// </summary>
    public static Measurement ConvertMeasurement(IInspectionPlanLookupService inspectionPlanLookupService, SimpleMeasurement m)
    {
      // Values are not converted here; the result holds only attributes and must be filled later,
      // for example by MergeWith.
      return new Measurement(m.Uuid,
                             m.PartUuid,
                             m.LastModified,
                             m.Created,
                             null,
                             ConvertAttributes(inspectionPlanLookupService, m.Attributes));
    }

    /// <summary>
    /// Returns a collection of service measurements as document <see cref="Measurement"/>.
    /// </summary>
    public static Measurement[] ConvertMeasurements(this IInspectionPlanLookupService inspectionPlanLookupService, SimpleMeasurement[] measurements)
    {
      // A null array throws here, unlike ConvertAttributes, which accepts null.
      return measurements.Select(m => ConvertMeasurement(inspectionPlanLookupService, m)).ToArray();
    }

    /// <summary>
    /// Converts a list of <see cref="Attribute" /> to <see cref="AttributeValue" />.
    /// </summary>
    /// <param name="inspectionPlanLookupService">object that can provide information from the inspection plan</param>
    /// <param name="attributes">the attributes that are stored in the web API format</param>
    /// <returns>returns an array of the parsed attributes</returns>
    public static AttributeValue[] ConvertAttributes(IInspectionPlanLookupService inspectionPlanLookupService, Attribute[] attributes)
    {
      if (attributes is null)
      {
        return new AttributeValue[0];
      }

      List<AttributeValue> parsedAttributes = new List<AttributeValue>(attributes.Length);

      foreach (var attribute in attributes)
      {
        // Keys with no definition in the current configuration are skipped, so the result can be
        // shorter than the input.
        Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.AbstractAttributeDefinition definition = inspectionPlanLookupService.Configuration.GetDefinition(attribute.Key);
          
        if (definition is null)
        {
          continue;
        }

        // The definition parses the raw value, using the catalogs for catalog-based attributes.
        parsedAttributes.Add(new AttributeValue(attribute.Key, definition.GetParsedAttributeValue(inspectionPlanLookupService.Catalogs, attribute)));
      }

      return parsedAttributes.ToArray();
    }

    /// <summary>
    /// Converts a list of <see cref="DataCharacteristic"/> to <see cref="MeasurementValue"/>.
    /// </summary>
    /// <param name="inspectionPlanLookupService">object that can provide information from the inspection plan</param>
    /// <param name="measurementUuid">the unique id of the measurement</param>
    /// <param name="dataCharacteristrics">the low level characteristics of the web API</param>
    public static MeasurementValue[] ConvertValues(IInspectionPlanLookupService inspectionPlanLookupService,
                                                   Guid measurementUuid,
                                                   IEnumerable<DataCharacteristic> dataCharacteristrics)
    {
      List<MeasurementValue> measurementValues = new List<MeasurementValue>();

      if (dataCharacteristrics != null)
      {
        // Characteristics that cannot be converted produce null and are filtered out, so the
        // result holds only values that have an entity.
        measurementValues.AddRange(dataCharacteristrics.Select(ch => ConvertValue(inspectionPlanLookupService, measurementUuid, ch)).FilterNull());
      }

      return measurementValues.ToArray();
    }

    /// <summary>
    /// Converts a <see cref="DataCharacteristic"/> to <see cref="MeasurementValue"/>.
    /// </summary>
    /// <param name="inspectionPlanLookupService">object that can provide information from the inspection plan</param>
    /// <param name="measurementUuid">the unique id of the measurement</param>
    /// <param name="ch">the low level characteristics of the web API</param>
    public static MeasurementValue ConvertValue(this IInspectionPlanLookupService inspectionPlanLookupService,
                                                Guid measurementUuid,
                                                DataCharacteristic ch)
    {
      // A characteristic without a value yields null rather than an empty value; ConvertValues
      // drops it.
      if (ch.Value is null)
      {
        return null;
      }

      // A characteristic unknown to the inspection plan cannot be bound to an entity and is
      // dropped the same way.
      IInspectionPlanEntity entity = inspectionPlanLookupService.GetEntity(ch.Uuid);

      if (entity is null)
      {
        return null;
      }

      return new MeasurementValue(
        measurementUuid,
        entity,
        ConvertAttributes(inspectionPlanLookupService, ch.Value.Attributes));
    }
  }
}
